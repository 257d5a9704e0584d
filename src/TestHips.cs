using Mirror;

public class TEstHips : NetworkBehaviour
{
}
