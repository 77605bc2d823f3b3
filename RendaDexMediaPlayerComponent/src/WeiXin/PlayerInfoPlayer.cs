/*
 * View that shows the player code as styled text. Prepare records a status with every item
 * WAITING, registers the view as a PLAYERCODE listener on the data provider, builds a TextModel
 * from the element's attributes and places a theme-specific PlayerCode control as its only child.
 * When the provider later reports a code through OnFinished, the control's text is updated. Play
 * and Stop only toggle visibility.
 */
using RendaDex.Media.Constant;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Controls.WeiXin;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RendaDex.Media.PlayerComponent.WeiXin
{
    [Description("playermessage")]
    public class PlayerInfoPlayer : BaseElementView, IonFinishListener<string>, IStatusable
    {

        private ElementStatus CurrentStatus;
        ElementData data;
        IDataProvider dataProvider;
        BasePlayerCode PlayerCode;
        public PlayerInfoPlayer()
        {

        }

        public override void Prepare()
        {
            // element is set by Element.Prepare through SetElement before this Prepare is called.
            data = element.ElementData;
            CurrentStatus = new ElementStatus();
            CurrentStatus.ID = data["id"];

            CurrentStatus.Typename = data["type"];

            foreach (ItemData item in data.Items)
            {
                CurrentStatus.ProgramChildNodeAttrs.Add(new ElementItemStatus
                {
                    ID = item["id"],
                    Src = item["src"],
                    Status = "WAITING"
                });
            }


            // dataProvider must be assigned before LoadModel runs, because LoadModel reads the
            // current player code from it.
            dataProvider = element.DataProvider;

            dataProvider.AttachObserver(IDataProvider.PLAYERCODE, IDataProvider.ADDLISTENER, this);

            TextModel model = new TextModel();
            LoadModel(ref model);
           PlayerCode= PlayerInfoFactory.CreatePlayerCode(data["themestyle"]);
            PlayerCode.Model = model;
            PlayerCode.CodeText = dataProvider.PlayerCode;
            this.Children.Clear();
            this.Children.Add(PlayerCode);
        }

        private void LoadModel(ref TextModel model)
        {
            int forecolor = 0xff0000;
            int backcolor = 0;
            if (!int.TryParse(data["forecolor"], out forecolor)) forecolor = 0xff0000;
            int.TryParse(data["backcolor"], out backcolor);
            // Colours are parsed as decimal integers and split into RGB bytes: 16711680 (0xff0000)
            // gives R 255, G 0, B 0. An unparsable forecolor falls back to that red; an unparsable
            // backcolor becomes 0, which is black.
            model.Background = Color.FromRgb((byte)(backcolor >> 16), (byte)((backcolor & 0x00ff00) >> 8), (byte)backcolor);
            model.Foreground = Color.FromRgb((byte)(forecolor >> 16), (byte)((forecolor & 0x00ff00) >> 8), (byte)forecolor);
            model.Content = dataProvider.PlayerCode;
            int len = 0;
            int.TryParse(data["len"], out len);
            model.CutLen = len;
            model.FontName = data["fontName"];
            double fontsize = 0;
            double.TryParse(data["fontsize"], out fontsize);
            model.FontSize = fontsize;
            bool isTransparent = false;
            bool.TryParse(data["transparent"], out isTransparent);
            model.IsTransparent = isTransparent;

            // The one flag variable is reused; TryParse sets it to false on failure, so each
            // missing or malformed flag reads as false.
            bool.TryParse(data["bold"], out isTransparent);
            model.IsBold = isTransparent;
            bool.TryParse(data["underline"], out isTransparent);
            model.IsUnderLine = isTransparent;
            bool.TryParse(data["strikeout"], out isTransparent);
            model.IsStrickout = isTransparent;
            bool.TryParse(data["italic"], out isTransparent);
            model.IsItalic = isTransparent;
            bool.TryParse(data["stretch"], out isTransparent);
            model.IsStretch = isTransparent;
            TextModel.AlignType align;
            // An unrecognised position leaves align at the enum's default value.
            Enum.TryParse(data["position"], out align);
            model.Align = align;
        }





        public override void Play()
        {
            this.Visibility = Visibility.Visible;
        }

        public override void Pause()
        {

        }

        public override void Stop()
        {
            this.Visibility = Visibility.Collapsed;
        }

        public override void Release()
        {
            // Resets the recorded status before hiding the view and clearing the play state.
            ResetPlayStatus(ref CurrentStatus);
            Stop();
            CurrentState = PlayState.NONE;
        }

        public void OnFinished(string code)
        {
            // Codes that arrive before Prepare are ignored, because PlayerCode is still null.
            if (PlayerCode != null)
            {
                PlayerCode.CodeText = code;
            }
        }

        public void OnError()
        {
        }

        public Model.Other.ElementStatus GetStatus()
        {
            return CurrentStatus;
        }
    }
}
