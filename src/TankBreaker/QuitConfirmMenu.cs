/*
 * Quit confirmation panel; MenuBase supplies showing and button routing.
 */
using UnityEngine;

namespace TankBreaker
{
	public class QuitConfirmMenu : MenuBase
	{

	}
}
