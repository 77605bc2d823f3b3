/*
 * Builds a tree of playable units from ElementData and drives their on-screen views. Assigning
 * ElementData recursively creates child Elements, which inherit the parent's Container and
 * DataProvider. Prepare then creates the view through Factory, places it on the shared Canvas and,
 * for container-like types, builds a layout over the children. Play, Pause and Stop go first to
 * the view and then to the layout, while Quartz video views are held in a list until PlayVideo
 * starts them. Lookup helpers walk the tree by id, find the root, flatten descendants and collect
 * statuses; Release tears down the view and the layout independently.
 */
using RendaDex.Media.Model.ProgramData;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RendaDex.Media.PlayerComponent.Implements;
using System.Linq;
using System.Windows.Threading;
using RendaDex.Media.PlayerComponent.Util;
using RendaDex.Media.Model.Other;
using RendaDex.Media.PlayerComponent.StreamVideo;
using RendaDex.Media.Constant;
using RendaDex.Media.PlayerComponent.VideoAudio;
//元素是播放的单元


namespace RendaDex.Media.PlayerComponent.Core
{
    /// <summary>
    /// 元素类
    /// </summary>
    public class Element
    {
        /// <summary>
        /// Position and size in Canvas units; they are only read in Prepare, so they must be set
        /// before it runs to take effect.
        /// </summary>
        public int x;
        public int y;
        public int width;
        public int height;
        public long ID { get; private set; }

        public Element()
        {
            // Each instance draws its own ID, which Prepare passes to Factory.CreateView as a
            // string.
            ID = IDHelper.NewID();
        }

        /// <summary>
        /// 包含的子视图
        /// </summary>
        private List<Element> children = new List<Element>();

        /// <summary>
        /// 画面视图
        /// </summary>
        public FrameworkElement View { get; set; }
        /// <summary>
        /// 画面容器
        /// </summary>
        public Canvas Container { get; set; }

        /// <summary>
        /// 数据提供者
        /// </summary>
        public IDataProvider DataProvider { get; set; }

        /// <summary>
        /// 节目+区域
        /// </summary>
        public Element Parent { get; set; }
        /// <summary>
        /// Receives completion callbacks; EmptyComplate and OnComplate do nothing while it is null.
        /// </summary>
        OnComplateListener ComplateListener = null;

  
        ElementData elementData;


        /// <summary>
        /// 当前元素数据
        /// </summary>
        public ElementData ElementData
        {
            get { return elementData; }
            set
            {
                // Children are created here, at assignment, and copy this element's Container and
                // DataProvider as they are at that moment, so those two must be set before
                // ElementData or the subtree gets nulls. Besides containers, statepanel and the
                // two throughscreen types also get children; null entries in Elements are skipped
                // and the children list is appended to, not cleared.
                elementData = value;
                //初始化元素子元素
                if (this.IsContainer || ElementData["type"] == "statepanel" || ElementData["type"] == "throughscreenregion" || ElementData["type"] == "throughscreenwindow")
                {
                    for (var i = 0; i < elementData.Elements.Count; i++)
                    {
                        var item = elementData.Elements[i];

                        if (item != null)
                        {

                            var element = new Element();

                            element.Container = this.Container;
                            element.DataProvider = DataProvider;
                            element.Parent = this;
                            // Assigning the child's ElementData recurses, so the whole subtree is
                            // built depth-first by one assignment.
                            element.ElementData = item;
                            children.Add(element);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 元素布局
        /// </summary>
        private ILayout LayoutEx { get; set; }

        /// <summary>
        ///开放的布局摄制获取方法
        /// </summary>
        public ILayout Layout
        {
            get { return LayoutEx; }
        }

        /// <summary>
        /// 是否包含子布局
        /// </summary>
        public bool IsContainer
        {
            get
            {
                // Reads ElementData, so calling this before ElementData is set throws a
                // NullReferenceException.
                return "container" == ElementData["type"];
            }
        }
        /// <summary>
        /// 是否最顶层
        /// </summary>
        /// <returns></returns>
        public bool IsTop()
        {
            // An element whose Parent is null counts as a root; children built by the ElementData
            // setter always have Parent set to their creator.
            return this.Parent == null;
        }

        /// <summary>
        /// 加载列表完成后播放回调
        /// </summary>
        /// <param name="listener"></param>
        public void SetComplateListener(OnComplateListener listener)
        {
            this.ComplateListener = listener;
        }

        /// <summary>
        /// 假的视频播放
        /// </summary>
        public void EmptyComplate()
        {
            if (ComplateListener != null)
            {
                var id = this.elementData["id"];
                // Reports completion of this element's id with the flag true, unlike OnComplate,
                // which passes false and returns the listener's answer.
                ComplateListener.OnComplate(id, true);
            }
        }



        /// <summary>
        /// 列表完成后调用
        /// </summary>
        public bool OnComplate()
        {
            bool switched = false;
            if (ComplateListener != null)
            {
                // Returns whatever the listener reports; with no listener the result stays false.
                switched = ComplateListener.OnComplate(this.elementData["id"], false);
            }
            return switched;
        }

        /// <summary>
        /// 执行动作
        /// </summary>
        /// <param name="action"></param>
        public void DoAction(ActionData action)
        {
            // Views that do not implement IElementView ignore actions without any error.
            if (View is IElementView)
            {
                (View as IElementView).DoAction(action);
            }
        }
        //准备
        public void Prepare()
        {
            // Stopping and clearing the queued video players first means a second Prepare does not
            // leave players from the previous view in the list.
            PlayStop();
            players.Clear();
            var type = ElementData["type"];
            // A new view is created on every Prepare; a null result skips placement, but the
            // layout step below still runs.
            View = Factory.CreateView(type, ID.ToString());
            if (View is IElementView)
            {
                var view = (IElementView)View;
                // SetElement runs before the view's own Prepare so the view can read this
                // element's ElementData and DataProvider while preparing.
                view.SetElement(this);
                view.Prepare();
            }

            if (View != null)
            {
                View.Width = width;
                View.Height = height;
                Canvas.SetTop(View, y);
                Canvas.SetLeft(View, x);

                // The Contains check keeps the view from being added twice to the shared Canvas.
                if (!this.Container.Children.Contains(View))
                {
                    this.Container.Children.Add(View);
                }
            }

            ////初始化布局元素
            if (IsContainer || type == "throughscreenregion" || type == "throughscreenwindow")
            {
                // Only container and throughscreen types get a layout; statepanel gets children
                // from the setter but no layout here. Do receives this element before Prepare is
                // called on the layout.
                LayoutEx = Factory.CreateLayout(elementData["layout"]);
                if (LayoutEx != null)
                {
                    LayoutEx.Do(this);
                    LayoutEx.Prepare();
                }
            }
        }


        /// <summary>
        /// Quartz video views collected by Play, started by PlayVideo and stopped by PlayStop; the
        /// list is cleared in Prepare and Release.
        /// </summary>
        private List<IElementView> players = new List<IElementView>();

        /// <summary>
        /// 本地视频播放操作
        /// </summary>
        public void PlayVideo()
        {
            foreach (var item in players)
            {
                item.Play();
            }
        }
        /// <summary>
        /// 本地视频播放停止
        /// </summary>
        public void PlayStop()
        {
            foreach (var item in players)
            {
                item.Stop();
            }
        }


        /// <summary>
        /// 播放
        /// </summary>
        public void Play()
        {
            try
            {
                if (View is IElementView)
                {
                    if (View is StreamVideoElementPlayer)
                    {
                        NTrace.LogAppMessage("Player", "this.View is StreamVideoElementPlayer");
                    }
                    if (View is QuartzVideoElementPlayer)
                    {
                        var videoPlayer = View as IElementView;
                        // Quartz video views are not started here; they are queued once, with
                        // IndexOf guarding against duplicates, and start only when PlayVideo is
                        // called.
                        if (players.IndexOf(videoPlayer) == -1)
                        {
                            players.Add(videoPlayer);
                        }
                    }
                    else
                    {
                        (View as IElementView).Play();
                    }
                }

                if (LayoutEx != null)
                {
                    LayoutEx.Play();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the view or the layout is logged and swallowed, so the
                // layout's Play is skipped if the view throws first.
                LogManger.log.Error(ex.Message);
            }
        }
        /// <summary>
        /// 暂停
        /// </summary>
        public void Pause()
        {

            if (View is IElementView)
            {
                (View as IElementView).Pause();
            }

            if (LayoutEx != null)
            {
                LayoutEx.Pause();
            }
        }
        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            if (View is IElementView)
            {
                (View as IElementView).Stop();
            }

            if (LayoutEx != null)
            {
                LayoutEx.Stop();
            }
        }

        /// <summary>
        /// 加载当前状态列表
        /// </summary>
        /// <param name="list"></param>
        public void LoadStatus(List<ElementStatus> list)
        {
            if (View is IStatusable)
            {
                // Statuses are gathered pre-order: this element's view first, then each child's
                // subtree in order.
                list.Add((View as IStatusable).GetStatus());
            }

            if (Children.Count > 0)
            {
                foreach (var item in Children)
                {
                    item.LoadStatus(list);
                }
            }
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Release()
        {
            players.Clear();
            try
            {
                // Each teardown step has its own try, so a failure in Stop or in the layout still
                // lets the view be released and removed.
                Stop();
            }
            catch
            {
            }


            try
            {
                if (LayoutEx != null)
                {
                    LayoutEx.Release();
                }
            }
            catch
            {

            }

            try
            {
                if (View is IElementView)
                {
                    // The view is cast to BaseElementView here; the finally nulls View and
                    // LayoutEx whatever happens, so Prepare must run again before Play shows
                    // anything.
                    var view = View as BaseElementView;
                    view.Release();
                    this.Container.Children.Remove(view);
                }
            }
            catch
            {

            }
            finally
            {
                View = null;
                LayoutEx = null;
            }
        }


        /// <summary>
        /// 获取下一级子元素
        /// </summary>
        public List<Element> Children
        {
            get
            {
                return children;
            }
        }

        /// <summary>
        /// 根据事件获取动作
        /// </summary>
        public List<ActionData> FindActionByEvent(string eventString)
        {
            var list = new List<ActionData>();


            // Only the first event whose type matches contributes actions; no match yields an
            // empty list.
            foreach (var item in ElementData.Events)
            {
                if (item["type"] == eventString)
                {
                    list.AddRange(item.Actions);
                    break;
                }
            }
            return list;
        }


        /// <summary>
        /// 根据元素ID查找元素
        /// </summary>
        public Element FindElementById(string id)
        {
            Element resultElement = null;
            // Depth-first search: first this element, then each child's id, then that child's
            // subtree; the first match wins and null means not found.
            if (this.ElementData["id"] == id)
            {
                resultElement = this;
            }
            else
            {
                foreach (Element tempElement in Children)
                {
                    if (id == tempElement.ElementData["id"])
                    {
                        resultElement = tempElement;
                        break;
                    }
                    else if (tempElement.IsContainer || tempElement.Children.Count > 0)
                    {
                        // The recursive call re-checks the child's own id, which already failed
                        // above, before it searches that child's children.
                        resultElement = tempElement.FindElementById(id);
                    }
                    if (resultElement != null)
                        break;

                }
            }
            return resultElement;
        }
        /// <summary>
        /// 查找该元素所属的顶层元素
        /// </summary>
        public Element FindTop()
        {
            if (this.IsTop())
            {
                return this;
            }
            else
            {
                // Walks Parent links up to the root.
                return Parent.FindTop();
            }
        }

        /// <summary>
        /// 获取当前元素下的所有节目
        /// </summary>
        public List<Element> GetElementList()
        {
            var list = new List<Element>();
            // The walk starts from Children, so the result excludes this element; order is
            // pre-order, each parent before its descendants.
            GetElement(Children, list);
            return list;
        }

        public void GetElement(List<Element> children, List<Element> list)
        {
            foreach (var item in children)
            {
                list.Add(item);
                if (item.Children.Count > 0)
                {
                    GetElement(item.Children, list);
                }
            }

        }
    }
}
