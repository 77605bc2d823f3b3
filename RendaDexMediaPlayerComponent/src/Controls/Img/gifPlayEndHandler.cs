/*
 * Declares a parameterless, void delegate type used for a play-end notification.
 */
using System.Windows;
using System.Windows.Controls;

namespace RendaDex.Media.PlayerComponent.Controls.Img
{
    public delegate void gifPlayEndHandler();
}
