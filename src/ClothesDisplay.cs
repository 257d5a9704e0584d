/*
 * Declares an empty networked behaviour with no fields or logic.
 */
using Mirror;

public class ClothesDisplay : NetworkBehaviour
{
}
