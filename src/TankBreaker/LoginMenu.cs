/*
 * Login panel relying entirely on MenuBase for showing and button routing.
 */
using UnityEngine;

namespace TankBreaker
{
	public class LoginMenu : MenuBase
	{
		
	}
}
