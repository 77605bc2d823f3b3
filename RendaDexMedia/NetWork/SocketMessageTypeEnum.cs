namespace RendaDex.Media.NetWork
{
    /// <summary>
    /// Message types of the local protocol (MessageHelper frames). A session ends with Ack (1), as
    /// the Adapter's sessions do. The player's commands (port 6104) are numbered like the Adapter's
    /// requests to the terminal service: a request odd, its own reply the even number after it; the
    /// replies 3122, 3124 and 3126 and the ad and heartbeat types 4012, 4014 and 4103 are written as
    /// numbers in LocalServer and are not repeated here.
    /// </summary>
    public enum SocketMessageTypeEnum
    {
        SocketMessageTypeAck = 1,
        SocketMessageTypeFail = 2,
        SocketMessageTypeSuccess = 3,
        SocketMessageTypeASuccess = 4,

        PlayerPlay = 3101,
        PlayerStop = 3103,
        PlayerPause = 3105,
        RequestPlayerReset = 3107,
        PlayerResetSuccess = 3108,
        RequestPlayerStart = 3109,
        PlayerStartSuccess = 3110,
        RequestPlayerClose = 3111,
        PlayerCloseSuccess = 3112,
        RequestPlayerToFront = 3113,
        PlayerToFrontSuccess = 3114,
        RequestPlayerVisible = 3115,
        RequestPlayerVisibleSet = 3117,
        PlayerVisibleSetSuccess = 3118,
        LocalRequestSetProgram = 3119,
        PlayerSetProgramSuccess = 3120,
        LocalRequestProgramStop = 3121,
        LocalRequestSetProgramText = 3123,
        LocalRequestProgramTextStop = 3125,
        RequestPlayerExit = 3127,
        PlayerExitSuccess = 3128,
        RequestPlayProgramAction = 3129,
        GetPlayerState = 3131,
        GetPlayerStateSuccess = 3132,
        GetPlayerState2 = 3133,
        GetPlayerStateSuccess2 = 3134,
        RequestAddDataSource = 3135,
        SetQueueSource = 3137,
        RequestSyncIoData = 3139,
        RequestWeiXinTaskLoading = 3141,
        RequestAddWeiXinTask = 3143,
        RequestPlayerCodeChanged = 3145,
    }
}
