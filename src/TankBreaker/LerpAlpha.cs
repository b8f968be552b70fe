/*
 * Fades an Image's alpha from 0 up to 1 once per trigger: Go, or ticking _go in the Inspector,
 * arms the fade, and Update starts it from zero on the next frame, advancing it by Speed per
 * second of real or scaled time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TankBreaker
{
	/// <summary>
	/// Lerps an image's alpha from fully transparent to fully opaque.
	/// </summary>
	public class LerpAlpha : MonoBehaviour
	{
		private enum STATE
		{
			IDLE,
			LERPING
		}

		public float Speed = 1.0f;

		public bool IgnoreTimeScale = true;

		[SerializeField]
		private Image _image;

		private float _currentPercentage;
		
		private STATE _state;

		[SerializeField]
		private bool _go;

		void Update()
		{
			switch( _state )
			{
			case STATE.IDLE:
				if( _go )
				{
					_go = false;
					_currentPercentage = 0.0f;
					_state = STATE.LERPING;
				}
				break;

			case STATE.LERPING:
				float delta;

				if( IgnoreTimeScale )
				{
					delta = Time.unscaledDeltaTime;
				}
				else
				{
					delta = Time.deltaTime;
				}

				// cap it in case we drop a frame
				if( delta < 0 || delta > 0.1f )
				{
					// With Speed 1, a 0.5 s frame hitch advances the fade by only 0.1, so the fade
					// is never skipped in one jump.
					delta = 0.1f;
				}

				_currentPercentage += delta * Speed;

				if( _currentPercentage >= 1.0f )
				{
					// The final alpha is still written on this frame, so the fade always ends at
					// exactly 1.
					_currentPercentage = 1.0f;
					_state = STATE.IDLE;
				}

				Color color = _image.color;
				color.a = Mathf.Lerp( 0.0f, 1.0f, _currentPercentage );
				_image.color = color;
				break;
			}
		}

		public void Go()
		{
			_go = true;
		}
	}
}
