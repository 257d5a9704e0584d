/*
 * Networked behaviour with no fields or methods of its own.
 */
using Mirror;

public class TestHips : NetworkBehaviour
{
}
