// Stand-in for the UC game SDK's GameParamInfo (the "gameParams" given to initSDK).
public class GameParamInfo
{
    public int GameId { get; set; }
    public bool EnablePayHistory { get; set; }
    public bool EnableUserChange { get; set; }
    public UCOrientation Orientation { get; set; }
}
