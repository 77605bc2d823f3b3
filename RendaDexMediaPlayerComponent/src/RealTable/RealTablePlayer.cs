/*
 * Displays a table built from the element's "content" setting together with text pushed from a
 * data provider under the "dataexchange" key. Prepare builds an initial table with no text,
 * registers this object as an observer and requests data. Each OnFinished callback stores the
 * latest model and, on the UI thread, rebuilds the table only while playing. Play, Pause and Stop
 * move between states through the base class. Pause freezes the table in place, while Stop
 * discards it so the next Play rebuilds it from the last model received.
 */
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.RealTable.Elements;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace RendaDex.Media.PlayerComponent.RealTable
{
    [Description("real-table")]
    public class RealTablePlayer : BaseElementView, IonFinishListener<DataExchangeModel>, IStatusable
    {
        RealTableElement table = null;
        IDataProvider dataProvider;
        ElementStatus CurrentStatus;
        ElementData data = null;

        /// <summary>
        /// Latest model from the provider, kept so that a Play after Stop can rebuild the table
        /// with the most recent text.
        /// </summary>
        DataExchangeModel currentModel;
        string CurrentPlayItem;
        public override void Prepare()
        {
            this.data = this.element.ElementData;
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];
            CurrentStatus.Typename = data["type"];
            // Shows an empty table straight away, before any provider data arrives.
            ShowTable(null);
            dataProvider = element.DataProvider;
            // Registers before requesting, so a reply delivered during GetData can already reach
            // OnFinished.
            dataProvider.AttachObserver("dataexchange", "addlistener", this);
            dataProvider.GetData("dataexchange");
            base.Prepare();
        }
        public override void Play()
        {
            // Data is null only when Prepare has not run. Completion is then reported through the
            // dispatcher rather than inside Play.
            if (data == null)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.element.EmptyComplate();
                                }));
                return;
            }
            if (CurrentState == PlayState.PLAYING)
            {
                return;
            }
            // In the enum's default state, the table built in Prepare is used as it is. A paused
            // table resumes in place, and any other state, such as after Stop, gets a fresh table
            // built from the last received model.
            if (CurrentState != default(PlayState))
            {
                if (CurrentState == PlayState.PAUSED)
                {
                    table.IsPause = false;
                }
                else
                {
                    if (table != null)
                    {
                        table = null;
                    }
                    ShowTable(currentModel);
                }
                this.Visibility = Visibility.Visible;
            }
            base.Play();
        }

        private void ShowTable(DataExchangeModel dataExchangeModel)
        {
            try
            {
                CurrentPlayItem = data["id"];
                string fontName = "黑体";
                if (!string.IsNullOrEmpty(data["fontName"]))
                {
                    fontName = data["fontName"];
                }

                double fontSize;
                double.TryParse(data["fontsize"], out fontSize);
                int forecolor;
                int.TryParse(data["forecolor"], out forecolor);
                // A failed parse leaves forecolor at 0, so the text is black; the value packs
                // 0xRRGGBB, just like the background below.
                Color color = Color.FromRgb((byte)(forecolor >> 16), (byte)((forecolor & 0x00FF00) >> 8), (byte)forecolor);

                string RealTableText = "";
                if (dataExchangeModel != null)
                {
                    RealTableText = dataExchangeModel.Content;
                }
                // Builds the table from the configured content, the latest text (empty when there
                // is no model), the element's size and the parsed font settings.
                table = new RealTableElement(data["content"], RealTableText, 15, new Size(element.width, element.height), fontSize, color, fontName);
                bool transparent;
                bool.TryParse(data["transparent"], out transparent);
                if (!transparent)
                {
                    int backcolor;
                    int.TryParse(data["backcolor"], out backcolor);
                    Color back = Color.FromRgb((byte)(backcolor >> 16), (byte)((backcolor & 0x00FF00) >> 8), (byte)backcolor);
                    table.Background = new SolidColorBrush(back);
                }
                // The old table is removed only after the new one is fully built. If anything
                // above throws, the exception is swallowed and the previous children stay on
                // screen.
                this.Children.Clear();
                this.Children.Add(table);
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }
        }
        public override void Pause()
        {
            // Has no effect unless the element is playing, so pausing twice or before Play does
            // nothing.
            if (CurrentState == PlayState.PLAYING)
            {
                if (table != null)
                {
                    table.IsPause = true;
                }

                base.Pause();
            }
        }
        public override void Stop()
        {
            // The status is reset on every Stop, even when the state check below skips the rest.
            ResetPlayStatus(ref CurrentStatus);
            if (CurrentState == PlayState.PLAYING || CurrentState == PlayState.PAUSED)
            {
                if (table != null)
                {
                    table.IsPause = true;
                    table.Visibility = Visibility.Hidden;
                }
                this.Visibility = Visibility.Hidden;
                // Clearing the table makes the next Play go through ShowTable.
                table = null;
                base.Stop();
            }
        }
        public void OnError()
        {
        }

        public void OnFinished(DataExchangeModel e)
        {
            currentModel = e;
            // The rebuild is queued on the dispatcher so it touches the UI on its own thread. The
            // state is checked there, so a model that arrives while paused or stopped is only
            // stored.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (CurrentState == PlayState.PLAYING)
                {
                    ShowTable(e);
                }
            }));
        }

        /// <summary>
        /// Returns the status built in Prepare, which holds no item entries.
        /// </summary>
        public ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
}
