/*
 * Turns the first touch on screen into one of four swipe directions, reported for a single update.
 * Awake fixes a reference length from the screen and deactivates the object. While the object is
 * active, ManagedUpdate records where and when a touch began. When the touch ends quickly and far
 * enough away, it picks the dominant axis.
 */
using System;
using Assets.Game.Scripts.Data;
using UnityEngine;
using Assets.Utilities.Runtime;
using UnityEngine.AddressableAssets;

namespace Assets.Game.Scripts.Utilities {
	/// <inheritdoc />
	/// <summary>
	/// Interprets simple input swipes delivered by the mouse, touch or using the keyboard.
	/// </summary>
	public class SwipeInput : MonoBehaviour, IManagedUpdate, IMonoBehaviourExtension {
	
		#region Serializable fields

		/// <summary>
		/// Seconds allowed between touch start and end; slower gestures are ignored.
		/// </summary>
		[SerializeField]
		private float _maxSwipeTime = 0.5f;
		/// <summary>
		/// Minimum swipe length as a fraction of _refSize, because positions are divided by it.
		/// </summary>
		[SerializeField]
		private float _minSwipeDistance = 0.05f;
		[SerializeField]
		private Orientation _orientation;

		#endregion

		private enum Orientation {
			Horizontal,
			Vertical
		}
	
		#region Unity event functions

		private void Awake() {
			// Screen width or height in pixels, chosen by orientation. For example, with width
			// 1000, a swipe from x 100 to x 300 has length 0.2.
			_refSize = _orientation == Orientation.Horizontal ? Screen.width : Screen.height;
			gameObject.SetActive(false);
		}
		
		#endregion
	
		#region Unity utilities functions

		#endregion

		#region Public interface

		/// <summary>
		/// Gets this behaviour component.
		/// </summary>
		public MonoBehaviour Behaviour => this;

		/// <summary>
		/// Direction of the last swipe.
		/// </summary>
		public Vector2 SwipeDirection => _swipeDirection;

		/// <inheritdoc />
		/// <summary>
		/// Update this input device.
		/// </summary>
		public void ManagedUpdate() {
			if (!gameObject.activeSelf) {
				return;
			}
			
			// Reset on each call, so a detected direction lasts only until the next update.
			_swipeDirection = Vector2.zero;
			if (Input.touches.Length == 0) {
				return;
			}
			var touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Began) {
				_startPos = new Vector2(touch.position.x / _refSize, touch.position.y / _refSize);
				_startTime = Time.time;
			}

			// Skips touches that are still moving and gestures slower than _maxSwipeTime.
			if (touch.phase != TouchPhase.Ended || Time.time - _startTime > _maxSwipeTime) {
				return;
			}

			var endPos = new Vector2(touch.position.x / _refSize, touch.position.y / _refSize);
			var swipe = new Vector2(endPos.x - _startPos.x, endPos.y - _startPos.y);
			
			if (swipe.magnitude < _minSwipeDistance) {
				return;
			}

			// Ties go to the vertical axis. For example, a normalized swipe of (0.2, 0.05) has
			// magnitude about 0.206, passes the 0.05 minimum and maps to right.
			if (Mathf.Abs(swipe.x) > Mathf.Abs(swipe.y)) {
				_swipeDirection = swipe.x > 0 ? Vector2.right : Vector2.left;
			} else {
				_swipeDirection = swipe.y > 0 ? Vector2.up : Vector2.down;
			}
		}

		#endregion

		#region Non public members


		private float _refSize;
		private Vector2 _swipeDirection;
		private Vector2 _startPos;
		private float _startTime;
		#endregion

	}
}
