/*
 * View that shows print previews driven by print notifications. Prepare places a theme-specific
 * preview control as its only child and registers the view as a PRINT listener with the data
 * provider. Integer codes then arrive through OnFinished and are mapped to preview actions. Play
 * and Stop only toggle visibility.
 */
using RendaDex.Media.Model.ProgramData;
using RendaDex.Media.PlayerComponent.Controls.WeiXin;
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Implements;
using RendaDex.Media.PlayerComponent.Util;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.WeiXin
{
    [Description("printanimation")]
    public class PreviewPlayer : BaseElementView, IonFinishListener<int>
    {
        ElementData data;
        IDataProvider dataProvider;
        BasePreview Preview;
        public PreviewPlayer()
        {


        }
        public override void Prepare()
        {
            data = element.ElementData;

            dataProvider = element.DataProvider;
            Preview = PreviewFactory.CreatePreview(data["themestyle"]);
            this.Children.Clear();
            this.Children.Add(Preview);
            // The remove call for this same observer comes before the add, so the provider
            // receives a deregistration before each registration, including when Prepare runs
            // again.
            dataProvider.AttachObserver(IDataProvider.PRINT, IDataProvider.REMOVELISTENER, this);
            dataProvider.AttachObserver(IDataProvider.PRINT, IDataProvider.ADDLISTENER, this);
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
            Stop();
            CurrentState = PlayState.NONE;
        }

        public void OnFinished(int e)
        {
            // Each code maps to one preview action; 6 and any unlisted value are ignored.
            switch (e)
            {
                case 0:
                    this.Preview.FinishCurrentTask();
                    break;
                case 2:
                    // Code 2 reloads the preview images when no coin machine is in use and
                    // otherwise starts the print task; code 4 reloads the images and then starts
                    // coin input.
                    if (!CoinMachine.CoinMachineHelper.IsUseCoinMachine)
                    {
                        InitPreviewImage();
                    }
                    else
                    {
                        this.Preview.StartPrintTask();
                    }
                    break;
                case 1:
                    this.Preview.ShowPrintError();
                    break;
                case 3:
                    this.Preview.AddTaskLoading();
                    break;
                case 4:
                    InitPreviewImage();
                    this.Preview.InputCoinTask();
                    break;
                case 7:
                    InitPreviewImage();
                    break;
                case 5:
                    this.Preview.InputCoinTimeout();
                    break;
                case 8:
                    this.Preview.CoinMachineError();
                    break;
                default:
                    break;
            }
        }

        private void InitPreviewImage()
        {
            // The provider's result for PRINTTASK with argument 3 is cast to a list of strings, so
            // a result of a different type throws InvalidCastException.
            var list = (IList<string>)dataProvider.GetData(IDataProvider.PRINTTASK, 3);
            Preview.InitializeImage(list);
        }

        public void OnError()
        {
        }
    }
}
