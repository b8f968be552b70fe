/*
 * Shows a combo multiplier label that swells over time and, at multipliers 3, 6, 9, 12 and 15, a
 * coloured message that grows and then clears. SetMultiplier is the entry point: a value below 2
 * hides everything at once, and any other change raises _show, which Update consumes on the next
 * frame. In Update, a new multiplier either restarts the combo animation or switches to a message.
 * The combo hides itself once its scale reaches the maximum, and a finished message hands control
 * back to the combo state.
 */
using UnityEngine;

namespace TankBreaker
{
	/// <summary>
	/// Displays if the player is currently on a kill streak by multiplying his score.
	/// </summary>
	public class ComboUI : MonoBehaviour
	{
		private enum STATE
		{
			LIMBO,
			HIDDEN,
			SHOWING_COMBO,
			SHOWING_MESSAGE
		}

		[SerializeField]
		private UnityEngine.UI.Text _comboText;

		[SerializeField]
		private UnityEngine.UI.Text _multiplierText;

		[SerializeField]
		private UnityEngine.UI.Text _messageText;

		/// <summary>
		/// Needs at least five entries; indexes 0 to 4 colour the five milestone messages in order.
		/// </summary>
		[SerializeField]
		private Color[] _colors;

		private STATE _state;

		private bool _show;

		private float _showTime = 3.0f;

		private float _timeToHide;

		private int _multiplier;

		private Vector3 _comboStartScale = Vector3.one;

		private Vector3 _comboMaxScale = new Vector3( 1.25f, 1.25f, 1.25f );

		/// <summary>
		/// Progress per second of scaled time: 0.5 means the combo reaches full size, and therefore
		/// hides, after 2 seconds.
		/// </summary>
		private float _comboScaleSpeed = 0.5f;

		private float _comboScalePercentage;

		private Vector3 _messageStartScale = Vector3.one;

		private Vector3 _messageMaxScale = new Vector3( 1.5f, 1.5f, 1.5f );

		/// <summary>
		/// At 0.6 per second, a message finishes and clears after about 1.67 seconds of scaled
		/// time.
		/// </summary>
		private float _messageScaleSpeed = 0.6f;

		private float _messageScalePercentage;

		private void Update()
		{
			switch( _state )
			{
			case STATE.LIMBO:
				_state = STATE.HIDDEN;
				break;

			case STATE.HIDDEN:
				if( _show )
				{
					_show = false;

					// A raised _show with a multiplier of 1 or less is consumed without showing
					// anything.
					if( _multiplier > 1 )
					{
						if( SetMessage() )
						{
							_state = STATE.SHOWING_MESSAGE;
						}
						else
						{
							_state = STATE.SHOWING_COMBO;
						}
					}
				}
				break;

			case STATE.SHOWING_COMBO:
				if( _show )
				{
					_show = false;
					if( SetMessage() )
					{
						_state = STATE.SHOWING_MESSAGE;
					}
				}
				else
				{
					UpdateCombo();

					// The exact comparison works because UpdateCombo clamps the percentage to 1.0.
					if( _comboScalePercentage == 1.0f )
					{
						Hide();
					}
				}
				break;

			case STATE.SHOWING_MESSAGE:
				if( _show )
				{
					_show = false;
					// A non-milestone multiplier keeps the running message going, since its scale
					// is not reset, but the combo animation restarts.
					SetMessage();
				}
				else
				{
					UpdateCombo();

					if( UpdateMessage() )
					{
						_state = STATE.SHOWING_COMBO;
					}
				}
				break;
			}
		}

		private void UpdateCombo()
		{
			_comboScalePercentage += Time.deltaTime * _comboScaleSpeed;
			if( _comboScalePercentage > 1.0f )
			{
				_comboScalePercentage = 1.0f;
			}

			Vector3 scale = Vector3.Lerp( _comboStartScale, _comboMaxScale, _comboScalePercentage );
			_comboText.transform.localScale = scale;
			_multiplierText.transform.localScale = scale;
		}

		private bool UpdateMessage()
		{
			bool done = false;

			_messageScalePercentage += Time.deltaTime * _messageScaleSpeed;
			// Progress past 1 is not clamped here, but Vector3.Lerp clamps its factor, so the
			// scale stops at the maximum.
			_messageText.transform.localScale = Vector3.Lerp( _messageStartScale, _messageMaxScale, _messageScalePercentage );
			if( _messageScalePercentage >= 1.0f )
			{
				_messageText.text = string.Empty;
				done = true;
			}

			return done;
		}

		/// <summary>
		/// Returns whether the multiplier is a message milestone; either way it re-enables the
		/// combo text and restarts the combo scale from its start.
		/// </summary>
		private bool SetMessage()
		{
			bool found = true;

			_comboText.enabled = true;

			if( _multiplier > 1 )
			{
				_multiplierText.text = _multiplier.ToString() + "X";
			}

			// message
			switch( _multiplier )
			{
			case 3:
				_messageText.text = "酷!";
				_messageText.color = _colors[0];
				break;
			case 6:
				_messageText.text = "太棒了!";
				_messageText.color = _colors[1];
				break;
			case 9:
				_messageText.text = "史诗!";
				_messageText.color = _colors[2];
				break;
			case 12:
				_messageText.text = "传奇!";
				_messageText.color = _colors[3];
				break;
			case 15:
				_messageText.text = "史诗传奇!";
				_messageText.color = _colors[4];
				break;
			default:
				found = false;
				break;
			}

			if( found )
			{
				_timeToHide = Time.unscaledTime + _timeToHide;

				// reset to zero scale
				_messageText.transform.localScale = _messageStartScale;
				_messageScalePercentage = 0.0f;
			}

			// reset combo's
			_comboText.transform.localScale = _comboStartScale;
			_multiplierText.transform.localScale = _comboStartScale;
			_comboScalePercentage = 0.0f;

			return found;
		}

		public void SetMultiplier( int multiplier )
		{
			// Repeating the same value does nothing; for example, 2 then 3 raises _show, while 3
			// then 1 hides at once.
			if( _multiplier != multiplier )
			{
				_multiplier = multiplier;

				if( multiplier < 2 )
				{
					Hide();
				}
				else
				{
					_show = true;
				}
			}
		}

		public void Hide()
		{
			_state = STATE.HIDDEN;

			_comboText.enabled = false;
			_multiplierText.text = string.Empty;
			_messageText.text = string.Empty;

			_show = false;
		}

		/// <summary>
		/// Available from the component's context menu in the Inspector, to step the combo one
		/// level at a time.
		/// </summary>
		[ContextMenu( "TestCombo" )]
		public void IncMultiplier()
		{
			SetMultiplier( _multiplier + 1 );
		}
	}
}
