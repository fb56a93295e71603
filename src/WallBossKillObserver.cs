/// <summary>
/// Adds nothing to BossKillObserver and inherits its behaviour unchanged.
/// </summary>
public class WallBossKillObserver : BossKillObserver
{

}
