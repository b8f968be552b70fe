/*
 * Declares an empty class with no members in the BallBlaster namespace.
 */
namespace BallBlaster
{
    using UnityEngine;

    public class Tools
    {
    }
}
