/*
 * A network behaviour with no members of its own.
 */
using Mirror;

public class PlayerUi : NetworkBehaviour
{
}
