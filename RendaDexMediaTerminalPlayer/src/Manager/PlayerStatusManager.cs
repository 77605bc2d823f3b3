/*
 * Declares an empty manager class; it has no fields, methods or state.
 */
using RendaDex.Media.PlayerComponent.Core;
using RendaDex.Media.PlayerComponent.Util;
using RendaDex.Media.Model.Other;
using RendaDex.Media.Model.ProgramData;

namespace RendaDex.Media.Terminal.Player.Manager
{
    public class PlayerStatusManager
    {
    }
}
