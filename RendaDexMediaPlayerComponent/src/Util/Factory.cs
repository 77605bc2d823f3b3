/*
 * Finds view and layout types by reflection and creates them by a lowercase key. The static
 * constructor loads Media.PlayerComponent.dll from the application base directory. It registers
 * each public, non-abstract class that derives from BaseElementView or implements ILayout under
 * the lowercased text of its DescriptionAttribute. CreateView resolves a type from the element
 * type and keeps one instance per element ID in views, giving each new BaseElementView a config
 * from PlayerConfig.Init(). CreateLayout builds a new ILayout on every call.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using RendaDex.Media.Constant;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;

namespace RendaDex.Media.PlayerComponent.Util
{
    /// <summary>
    /// 工场类；项目组件类型引用到此工厂类方能进行运作。支持对播放主类、子类型的动态增加（继承BaseElementView或实现ILayout）
    /// </summary>
    static class Factory
    {
        /// <summary>
        /// The Synchronized wrappers lock each write to these tables. Their indexers return null
        /// for a missing key, and the lookups below rely on that.
        /// </summary>
        static Hashtable layoutTypes = Hashtable.Synchronized(new Hashtable()); 
        static Hashtable views = Hashtable.Synchronized(new Hashtable()); 
        static Hashtable elementPlayerTypes = Hashtable.Synchronized(new Hashtable()); 
        static Factory()
        {
            FindTypes();
        }
        /// <summary>
        /// 寻找类型
        /// </summary>
        private static void FindTypes()
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Media.PlayerComponent.dll");
            // LoadFrom throws if the file is missing, and an exception here surfaces as
            // TypeInitializationException on the first use of Factory.
            Assembly assembly = Assembly.LoadFrom(path);
            if (null != assembly)
            {
                FilterPlayerType(assembly);
                FilterLayoutType(assembly);
            }
        }
        /// <summary>
        /// 排出布局类
        /// </summary>
        /// <param name="assembly"></param>
        private static void FilterLayoutType(Assembly assembly)
        {
            foreach (Type type in Array.FindAll<Type>(assembly.GetTypes(),
                delegate(Type t)
                {
                    return t.IsClass
                        && !t.IsAbstract
                        && t.IsPublic
                        && t.GetInterface(typeof(ILayout).Name) == typeof(ILayout);
                }))
            {
                object[] attributes = type.GetCustomAttributes(typeof(DescriptionAttribute), false);
                // Types without a DescriptionAttribute are skipped. When two types share a
                // description, the one enumerated later overwrites the earlier one.
                if (null != attributes && attributes.Length > 0)
                {
                    DescriptionAttribute description = attributes[0] as DescriptionAttribute;
                    if (null != description)
                    {
                        layoutTypes[description.Description.ToLower()] = type;
                    }
                }
            }
        }
        public static ILayout CreateLayout(string layoutType)
        {
            ILayout layout = null;
            if (!string.IsNullOrEmpty(layoutType))
            {
                layoutType = layoutType.ToLower();
                // An unknown key yields a null Type, and Activator.CreateInstance then throws
                // ArgumentNullException. Null or empty input returns null instead.
                layout = (ILayout)Activator.CreateInstance(layoutTypes[layoutType] as Type);
            }
            return layout;
        }
      /// <summary>
        /// 排出元素播放类
        /// </summary>
        /// <param name="assembly"></param>
        private static void FilterPlayerType(Assembly assembly)
        {

            foreach (Type type in Array.FindAll<Type>(assembly.GetTypes(),
                delegate(Type t)
                {
                    return t.IsClass
                        && !t.IsAbstract
                        && t.IsPublic
                        && t.IsSubclassOf(typeof(BaseElementView));
                }))
            {
                object[] attributes = type.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (null != attributes && attributes.Length > 0)
                {
                    DescriptionAttribute description = attributes[0] as DescriptionAttribute;
                    if (null != description)
                    {
                        elementPlayerTypes[description.Description.ToLower()] = type;
                    }
                }
            }
        }
        /// <summary>
        /// 创建视图
        /// </summary>
        /// <param name="elementType"></param>
        /// <param name="eleID"></param>
        /// <returns></returns>
        public static FrameworkElement CreateView(string elementType, string eleID)
        {
            FrameworkElement view = null;
            Type type = GetPlayerType(elementType);
            // eleID must not be null, because Hashtable rejects null keys. When the type is
            // unknown a null view is stored, which the next call treats as absent and retries.
            if (null == views[eleID])
            {
                if (null != type)
                {
                    view = (FrameworkElement)Activator.CreateInstance(type);
                    if (view is BaseElementView)
                    {
                        ((BaseElementView)view).cfg = PlayerConfig.Init();
                    }
                }
                views[eleID] = view; 
            }
            else
            {
                // The cached view is returned for the same ID even if elementType differs from the
                // first call.
                view = (FrameworkElement)views[eleID];
            }
            return view;
        }
        /// <summary>
        /// 得到元素类型
        /// </summary>
        /// <param name="elementType"></param>
        /// <returns></returns>
        public static Type GetPlayerType(string elementType)
        {
            // elementType must not be null. The match is case-insensitive because both the key and
            // the stored descriptions are lowercased.
            elementType = elementType.ToLower();
            return elementPlayerTypes[elementType] as Type;
        }
    }
}
