/*
 * Base class for the player's element views. It is a DockPanel whose virtual lifecycle methods
 * (Prepare, Play, Pause, Stop and Release) only record the matching PlayState in CurrentState, and
 * subclasses override them to add real work. SetElement stores the Element that subclasses and the
 * input handling read. cfg is filled in by the factory when it creates a view. ResetPlayStatus is
 * a static helper that marks every child node of an ElementStatus as waiting.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.Implements
{
    /// <summary>
    /// 播放界面视图的基类
    /// </summary>
    public class BaseElementView : DockPanel, IElementView
    {
        /// <summary>
        /// BaseInterationElementView reads this and ignores mouse input unless it is PLAYING, so an
        /// override that skips the base call leaves it unchanged.
        /// </summary>
        public PlayState CurrentState;
        protected Element element;
        public PlayerConfig cfg;

        /// <summary>
        /// The values of ElementItemStatus.Status.
        /// </summary>
        public static class StatusValue
        {
            public const string WAITING = "WAITING";
            public const string PLAYING = "PLAYING";
        }

        public BaseElementView()
        {
            // The last child added fills whatever space the docked siblings leave.
            LastChildFill = true;
        }

        public virtual void SetElement(Element element)
        {
            this.element = element;
        }

        public virtual bool DoAction(ActionData action)
        {
            return false;
        }

        public virtual void Prepare()
        {
            CurrentState = PlayState.PREPARED;
        }

        public virtual void Play()
        {
            CurrentState = PlayState.PLAYING;
        }

        public virtual void Pause()
        {
            CurrentState = PlayState.PAUSED;
        }

        public virtual void Stop()
        {
            CurrentState = PlayState.STOPED;
        }

        public virtual void Release()
        {
            CurrentState = PlayState.NONE;
        }

        public virtual void DoDraw()
        {
        }

        public virtual bool TopMost()
        {
            return false;
        }
        /// <summary>
        /// 初始化播放进度
        /// </summary>
        /// <param name="es"></param>
        public static void ResetPlayStatus(ref ElementStatus es)
        {
            // A null status or a null ProgramChildNodeAttrs list does nothing.
            if (es == null)
                return;
            if (es.ProgramChildNodeAttrs == null)
                return;
            foreach (var item in es.ProgramChildNodeAttrs)
            {
                item.Status = StatusValue.WAITING;
            }
        }

        protected void SendLog(Object[] parameters)
        {
            if (parameters == null) return;
            SendLog("log", parameters);
        }

        protected void SendLog(string type, Object[] parameters)
        {
        }
    }
}
