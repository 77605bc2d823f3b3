/*
 * Works out, from the metadata of the built Media.PlayerComponent.dll and without loading it,
 * which classes register as players and which as layouts, then compares their keys with fixed
 * lists. The test walks every type definition and skips non-public, abstract and interface types.
 * It reads each remaining type's [Description] string, then uses Bases to follow base classes
 * defined inside the dll and Implements to search their interfaces recursively. Find locates the
 * two reference types by namespace and name, and Description decodes the attribute's blob. The
 * player and layout checks are independent, so a type meeting both would count in both lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using Xunit;

namespace RendaDex.Media.Tests
{
    public class FactoryKeysTests
    {
        // Mono can't load the WPF-derived players, so the built dll is read as metadata, with
        // Util/Factory's rule: a public, non-abstract class that derives from BaseElementView
        // (players) or implements Core.ILayout (layouts) registers under its [Description], lower-cased.
        [Fact]
        public void Factory_registers_every_player_and_layout_of_the_built_dll_under_its_key()
        {
            var players = new List<string>();
            var layouts = new List<string>();
            // Factory loads the dll from the program folder under this name.
            using (var stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Media.PlayerComponent.dll")))
            using (var pe = new PEReader(stream))
            {
                // MetadataReader reads type tables straight from the PE file, so no type in the
                // dll is ever loaded or run.
                MetadataReader md = pe.GetMetadataReader();
                TypeDefinitionHandle view = Find(md, "RendaDex.Media.PlayerComponent.Implements", "BaseElementView");
                TypeDefinitionHandle layout = Find(md, "RendaDex.Media.PlayerComponent.Core", "ILayout");
                foreach (TypeDefinitionHandle handle in md.TypeDefinitions)
                {
                    TypeDefinition type = md.GetTypeDefinition(handle);
                    TypeAttributes attrs = type.Attributes;
                    // Comparing against VisibilityMask also excludes nested types, since a nested
                    // public type carries NestedPublic rather than Public.
                    if ((attrs & TypeAttributes.VisibilityMask) != TypeAttributes.Public
                        || (attrs & TypeAttributes.Abstract) != 0 || (attrs & TypeAttributes.Interface) != 0)
                    {
                        continue;
                    }
                    string key = Description(md, type);
                    // Types without a [Description] have no key and are never registered.
                    if (key == null)
                    {
                        continue;
                    }
                    // Skip(1) drops the type itself, so BaseElementView counts only as a base and
                    // is not listed as a player of its own.
                    if (Bases(md, handle).Skip(1).Contains(view))
                    {
                        players.Add(key.ToLower());
                    }
                    // Here Bases includes the type itself, so both a class that declares ILayout
                    // directly and one whose base declares it are counted.
                    if (Bases(md, handle).Any(b => Implements(md, b, layout)))
                    {
                        layouts.Add(key.ToLower());
                    }
                }
            }

            var expected = new[]
            {
                "inserttext", "queuenew", "taketicketbutton", "taketicketgroupbutton", "overnumber", "statepanel", "streamvideo",
                "button", "printanimation", "playermessage", "newqrcode", "qrcode", "electronicmap", "table", "throughscreenitem",
                "throughscreencallinfo", "throughscreenregion", "throughscreenwindow", "passthroughwindowwait", "meetingcurrent",
                "meetingroomname", "meetingallbooking", "meetingbookinglist", "queuesynthesize", "rss", "week", "weather", "picture",
                "syncpicture", "gif", "adarea", "real-table", "audio", "video", "document", "text", "title", "worldclock", "web", "date", "time",
                "application", "custom", "container",
            };
            // Both sides are sorted ordinally, so the order of type definitions in the dll does
            // not matter; a duplicate key would show up as an extra entry and fail the check.
            Assert.Equal(expected.OrderBy(k => k, StringComparer.Ordinal), players.OrderBy(k => k, StringComparer.Ordinal));
            // The key time is expected in both lists, once for a player and once for a layout.
            Assert.Equal(new[] { "absolute", "interaction", "time", "timesequence" }, layouts.OrderBy(k => k, StringComparer.Ordinal));
        }

        private static TypeDefinitionHandle Find(MetadataReader md, string ns, string name)
        {
            // Single throws if the type is missing or defined twice, which fails the test before
            // any key is collected.
            return md.TypeDefinitions.Single(h => md.GetString(md.GetTypeDefinition(h).Namespace) == ns && md.GetString(md.GetTypeDefinition(h).Name) == name);
        }

        // The type and its base classes as far as they are defined in the dll; a base from another
        // assembly can be neither BaseElementView nor implement ILayout.
        private static IEnumerable<TypeDefinitionHandle> Bases(MetadataReader md, TypeDefinitionHandle handle)
        {
            EntityHandle current = handle;
            // The walk stops at the first base that is not a TypeDefinition handle, such as a
            // reference into another assembly or the nil handle of a type without a base.
            while (current.Kind == HandleKind.TypeDefinition)
            {
                yield return (TypeDefinitionHandle)current;
                current = md.GetTypeDefinition((TypeDefinitionHandle)current).BaseType;
            }
        }

        // Type.GetInterface: the interfaces a type declares and those they extend.
        private static bool Implements(MetadataReader md, TypeDefinitionHandle type, TypeDefinitionHandle iface)
        {
            foreach (InterfaceImplementationHandle impl in md.GetTypeDefinition(type).GetInterfaceImplementations())
            {
                EntityHandle declared = md.GetInterfaceImplementation(impl).Interface;
                // An interface reached through a reference into another assembly is skipped; only
                // interfaces defined in the dll are compared and searched further.
                if (declared.Kind == HandleKind.TypeDefinition
                    && ((TypeDefinitionHandle)declared == iface || Implements(md, (TypeDefinitionHandle)declared, iface)))
                {
                    return true;
                }
            }
            return false;
        }

        // The string of the type's own [System.ComponentModel.Description(...)], or null.
        private static string Description(MetadataReader md, TypeDefinition type)
        {
            foreach (CustomAttributeHandle handle in type.GetCustomAttributes())
            {
                CustomAttribute attribute = md.GetCustomAttribute(handle);
                // DescriptionAttribute is defined outside the dll, so its constructor appears here
                // as a MemberReference; any other kind of constructor handle cannot be it.
                if (attribute.Constructor.Kind != HandleKind.MemberReference)
                {
                    continue;
                }
                EntityHandle parent = md.GetMemberReference((MemberReferenceHandle)attribute.Constructor).Parent;
                if (parent.Kind != HandleKind.TypeReference)
                {
                    continue;
                }
                TypeReference attributeType = md.GetTypeReference((TypeReferenceHandle)parent);
                if (md.GetString(attributeType.Namespace) == "System.ComponentModel" && md.GetString(attributeType.Name) == "DescriptionAttribute")
                {
                    // The blob holds a two-byte prolog followed by the constructor's string
                    // argument as a length-prefixed UTF-8 string, which ReadSerializedString
                    // returns.
                    BlobReader value = md.GetBlobReader(attribute.Value);
                    value.ReadUInt16(); // prolog
                    return value.ReadSerializedString();
                }
            }
            return null;
        }
    }
}
