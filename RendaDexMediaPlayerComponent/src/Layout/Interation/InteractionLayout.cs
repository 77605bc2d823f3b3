/*
 * Shows one child at a time over the whole element area. It starts with the child whose id matches
 * the element's homeId and switches to other children by id on request. On its first call, Do only
 * sizes the children and clears the active child; on later calls it also makes the active child's
 * view visible again. Prepare and Play pick the home child when none is active, ChangeById swaps
 * the active child, and Pause, Stop and Release act only on that child.
 */
using RendaDex.Media.PlayerComponent.Core;
using System.ComponentModel;
using System.Windows;

namespace RendaDex.Media.PlayerComponent.Layout.Interation
{
    [Description("interaction")]
    public class InteractionLayout : ILayout
    {
        private Element element;
        private Element activeChild;
        /// <summary>
        /// False until the first Do, which sets it and skips re-showing the active view.
        /// </summary>
        private bool layouted = false;
        private bool isChange = true;

        public void Do(Element element)
        {
            this.element = element;
            foreach (Element child in this.element.Children)
            {
                child.x = this.element.x;
                child.y = this.element.y;
                child.width = this.element.width;
                child.height = this.element.height;
            }

            if (!layouted)
            {
                layouted = true;
                this.activeChild = null;
                return;
            }

            if (activeChild != null)
            {
                var view = activeChild.View;
                if (view != null)
                {
                    view.Visibility = Visibility.Visible;
                }
            }
        }

        public void Prepare()
        {
            // When no child matches homeId, nothing is prepared, and Play tries the lookup again.
            activeChild = FindHome();
            if (activeChild == null)
            {
                return;
            }
            activeChild.Prepare();
        }

        public void Play()
        {
            if (element.Children.Count == 0)
            {
                return;
            }
            if (activeChild == null)
            {
                activeChild = FindHome();
                if (activeChild == null)
                {
                    return;
                }
                activeChild.Prepare();
            }
            activeChild.Play();
            activeChild.PlayVideo();
        }

        public void ChangeById(string id)
        {
            // Any failure is logged and swallowed; activeChild is reassigned only after the other
            // steps succeed, so it keeps the old child if the new child's Prepare or Play throws.
            try
            {
                // Asking for the child that is already active does nothing, so that child is not
                // restarted.
                if(activeChild!=null&&activeChild.ElementData["id"] == id)
                {
                    return;
                }
                var child = FindChildById(id);
                if (child != null)
                {
                    // The new child is prepared and started before the old one is released, and
                    // its video starts only after that release.
                    child.Prepare();
                    child.Play();
                    if (activeChild != null)
                    {
                        activeChild.Release();
                    }
                    child.PlayVideo();
                    activeChild = child;
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.StackTrace);
                LogManger.log.Info(ex.Message);
            }

        }

        public void ChangeToHome()
        {
            try
            {
                var homeId = element.ElementData["homeId"];

                // A blank or whitespace homeId does nothing, and any error here is ignored without
                // logging.
                if (!string.IsNullOrWhiteSpace(homeId))
                {
                    ChangeById(homeId);
                }
            }
            catch
            {
            }
        }

        public Element GetActiveChild()
        {
            return activeChild;
        }

        private Element FindHome()
        {
            var homeId = element.ElementData["homeId"];
            return FindChildById(homeId);
        }

        private Element FindChildById(string id)
        {
            // Returns the first child whose id equals the given id, or null when none matches.
            Element result = null;
            foreach (Element child in element.Children)
            {
                if (child.ElementData["id"] == id)
                {
                    result = child;
                    break;
                }
            }
            return result;
        }

        public void Pause()
        {
            if (activeChild != null)
            {
                activeChild.Pause();
            }
        }

        public void Stop()
        {
            if (activeChild != null)
            {
                activeChild.Stop();
            }
        }

        public void Release()
        {
            // Stop runs first, so the active child is stopped before it is released and dropped.
            Stop();
            if (activeChild != null)
            {
                activeChild.Release();
                activeChild = null;
            }
        }
    }
}
