/*
 * Game-over panel whose showing and button routing all come from MenuBase.
 */
using UnityEngine;

namespace TankBreaker
{
	public class GameOverMenu : MenuBase
	{
	}
}
