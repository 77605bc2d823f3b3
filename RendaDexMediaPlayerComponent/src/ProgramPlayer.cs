/*
 * The program engine that Player.exe's MainWindow drives: one Canvas, clipped to its bounds, on
 * which the views of the whole element tree are placed. LoadData parses the program text into
 * ElementData, builds the root Element on this canvas at the player's size and prepares it; Play,
 * Pause and Stop pass on to the root and to a pop-up insert text; Reset releases both and clears
 * the canvas. The player is the root's completion listener and answers false, so the program
 * loops. DoAction takes an action that comes back from the terminal service: an action carries no
 * sender, only the id of the content it switches to (contentId, read by ContainerView and
 * StatePanel), so it goes to the element that holds that content, or else to the root.
 * GetElementsStatus and GetCurrentState are also called from the local server's threads; they
 * read the tree on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;

namespace RendaDex.Media.PlayerComponent
{
    /// <summary>
    /// 节目播放器
    /// </summary>
    public class ProgramPlayer : Canvas, OnComplateListener
    {
        /// <summary>
        /// The program's root element (null until LoadData, and after Reset).
        /// </summary>
        private Element root;

        /// <summary>
        /// The pop-up text shown over the program (LoadTextData), or null.
        /// </summary>
        private Element insertText;

        private PlayState state = PlayState.NONE;

        public ProgramPlayer()
        {
            ClipToBounds = true;
        }

        /// <summary>
        /// 数据提供者; handed to every element of the tree.
        /// </summary>
        public IDataProvider DataProvider { get; set; }

        /// <summary>
        /// Builds the element tree of a program at the player's current size and prepares it.
        /// </summary>
        public void LoadData(string programXml)
        {
            root = CreateElement(programXml);
            root.SetComplateListener(this);
            root.Prepare();
            state = PlayState.PREPARED;
        }

        /// <summary>
        /// An element over the whole player. Container and DataProvider are set before
        /// ElementData, because setting ElementData builds the children with copies of them.
        /// </summary>
        private Element CreateElement(string xml)
        {
            var data = ElementDataHelper.Parse(xml);
            var element = new Element
            {
                Container = this,
                DataProvider = DataProvider,
                x = 0,
                y = 0,
                width = (int)(double.IsNaN(Width) ? ActualWidth : Width),
                height = (int)(double.IsNaN(Height) ? ActualHeight : Height)
            };
            element.ElementData = data;
            return element;
        }

        /// <summary>
        /// Starts the program, or resumes it after Pause or Stop. Like the layouts, it starts the
        /// external video players after the rest.
        /// </summary>
        public void Play()
        {
            if (root != null)
            {
                root.Play();
                root.PlayVideo();
                state = PlayState.PLAYING;
            }
            if (insertText != null)
            {
                insertText.Play();
            }
        }

        public void Pause()
        {
            if (root != null)
            {
                root.Pause();
                state = PlayState.PAUSED;
            }
            if (insertText != null)
            {
                insertText.Pause();
            }
        }

        public void Stop()
        {
            if (root != null)
            {
                root.Stop();
                state = PlayState.STOPED;
            }
            if (insertText != null)
            {
                insertText.Stop();
            }
        }

        /// <summary>
        /// Releases the program and the insert text and clears the canvas.
        /// </summary>
        public void Reset()
        {
            RemoveInsertText();
            if (root != null)
            {
                root.Release();
                root = null;
            }
            Children.Clear();
            state = PlayState.NONE;
        }

        /// <summary>
        /// The root has played its content once (or has nothing to show): false lets it go on,
        /// so the program loops.
        /// </summary>
        public bool OnComplate(string id, bool isEmpty = false)
        {
            return false;
        }

        /// <summary>
        /// Shows a pop-up text program (an inserttext element) over the program, in place of an
        /// earlier one.
        /// </summary>
        public void LoadTextData(string programXml)
        {
            RemoveInsertText();
            insertText = CreateElement(programXml);
            insertText.Prepare();
            insertText.Play();
        }

        public void RemoveInsertText()
        {
            if (insertText != null)
            {
                insertText.Release();
                insertText = null;
            }
        }

        /// <summary>
        /// Hands an action to the element whose content it names: contentId is the id of a child
        /// (a page of an interaction container, a state of a state panel), so its parent acts on
        /// it. An action that names no content of the program goes to the root.
        /// </summary>
        public void DoAction(ActionData data)
        {
            if (root == null || data == null)
            {
                return;
            }
            var target = root;
            var contentId = data["contentId"];
            if (!string.IsNullOrEmpty(contentId))
            {
                var content = root.FindElementById(contentId);
                if (content != null && content.Parent != null)
                {
                    target = content.Parent;
                }
            }
            target.DoAction(data);
        }

        /// <summary>
        /// The play state of each element that reports one, the insert text included.
        /// </summary>
        public List<ElementStatus> GetElementsStatus()
        {
            return OnUiThread(() =>
            {
                var list = new List<ElementStatus>();
                if (root != null)
                {
                    root.LoadStatus(list);
                }
                if (insertText != null)
                {
                    insertText.LoadStatus(list);
                }
                return list;
            });
        }

        public PlayState GetCurrentState()
        {
            return OnUiThread(() => state);
        }

        /// <summary>
        /// Whether the program holds an element of this type (the root included).
        /// </summary>
        public bool IsContainElement(string elementType)
        {
            if (root == null)
            {
                return false;
            }
            if (root.ElementData["type"] == elementType)
            {
                return true;
            }
            foreach (var element in root.GetElementList())
            {
                if (element.ElementData["type"] == elementType)
                {
                    return true;
                }
            }
            return false;
        }

        private T OnUiThread<T>(Func<T> read)
        {
            return Dispatcher.CheckAccess() ? read() : Dispatcher.Invoke(read);
        }
    }
}
