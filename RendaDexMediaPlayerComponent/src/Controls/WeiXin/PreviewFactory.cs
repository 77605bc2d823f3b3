/*
 * Builds the preview for a style name, compared case-insensitively. Every name yields
 * PreviewStyleA, and a null name throws because ToLower is called on it.
 */
using System;

namespace RendaDex.Media.PlayerComponent.Controls.WeiXin
{
    public class PreviewFactory
    {
        public static BasePreview CreatePreview(string style)
        {
            BasePreview preview = null;
            if (style.ToLower() == "stylea")
            {
                preview = new PreviewStyleA();
            }
            else
            {
                preview = new PreviewStyleA();
            }
            return preview;
        }
    }
}
