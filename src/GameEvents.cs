/*
 * Declares an empty networked behaviour with no fields or methods.
 */
using Mirror;
using UnityEngine;

public class GameEvents : NetworkBehaviour
{
}
