/*
 * Fits the game camera to the screen's aspect ratio and keeps the top of the grid lined up with a
 * UI anchor. SetAspect turns the camera aspect into a 0 to 1 blend between two configured ratios,
 * and that blend picks an orthographic size or a field of view. The camera is then moved up or
 * down (orthographic) or tilted (perspective) so the grid top sits where the UI camera shows the
 * anchor. Start does this once, and Update repeats it whenever the aspect, the projection mode or
 * the orthographic size changes.
 */
namespace BallBlaster
{
    using UnityEngine;

    public class CameraLocker : MonoBehaviour
    {
        [SerializeField]
        private Camera _camera;

        [SerializeField]
        private Transform _gridTopOrtho;

        [SerializeField]
        private Transform _gridTopFov;

        [SerializeField]
        private Camera _uiCamera;

        [SerializeField]
        private Transform _anchor;

        [SerializeField]
        private LineRenderer _testLine;

        [SerializeField]
        private LineRenderer _lowerFOVLine;

        [SerializeField]
        private float _minAspect;

        [SerializeField]
        private float _maxAspect;

        [SerializeField]
        private float _cameraAspect;

        /// <summary>
        /// Blend value: 0 at or below _minAspect, 1 at or above _maxAspect, and linear in between.
        /// </summary>
        [SerializeField]
        private float _aspect;

        /// <summary>
        /// Recorded after each adjustment so Update can tell a size change made elsewhere from its
        /// own.
        /// </summary>
        private float _lastOrthoSize;

        private bool _isOrtho;

        public Vector3 CameraPosFOV = Vector3.zero;

        public Vector3 CameraPosOrtho = Vector3.zero;

        public Vector3 CameraRotOrtho = Vector3.zero;

        public Vector2 MinAspect = new Vector2(9f, 21f);

        public Vector2 MaxAspect = new Vector2(9f, 16f);

        public float MinApsectOrtho = 9f;

        public float MaxAspectOrtho = 7f;

        public float MinAspectFOV = 85f;

        public float MaxAspectFOV = 75f;

        private void Start()
        {
            // Ratios are width over height, so the defaults give 9/21 ≈ 0.4286 and 9/16 = 0.5625;
            // the narrower screen is the minimum.
            _minAspect = MinAspect.x / MinAspect.y;
            _maxAspect = MaxAspect.x / MaxAspect.y;
            SetAspect();

            if (_camera.orthographic == true)
            {
                SetOrthhoToAspect();
                UpdateCameraPosOrtho();
                _isOrtho = true;
            }
            else
            {
                SetFovToAspect();
                UpdateCameraRotFov();
                _isOrtho = false;
            }
        }

        private void Update()
        {
            if (_cameraAspect != _camera.aspect
                || _isOrtho != _camera.orthographic
                || _camera.orthographicSize != _lastOrthoSize)
            {
                SetAspect();

                _isOrtho = _camera.orthographic;
                _lastOrthoSize = _camera.orthographicSize;

                if (_isOrtho == true)
                {
                    // Pitch is reset first because UpdateCameraPosOrtho divides by the cosine of
                    // the current pitch.
                    _camera.transform.localEulerAngles = CameraRotOrtho;

                    SetOrthhoToAspect();
                    UpdateCameraPosOrtho();
                }
                else
                {
                    // Position is reset because UpdateCameraRotFov measures angles from the camera
                    // position; rotation is not reset, so the tilt is corrected from its current
                    // value.
                    _camera.transform.position = CameraPosFOV;

                    SetFovToAspect();
                    UpdateCameraRotFov();
                }
            }
        }

        private void SetAspect()
        {
            _cameraAspect = _camera.aspect;

            if (_cameraAspect < _minAspect)
            {
                _aspect = 0f;
            }
            else if (_cameraAspect > _maxAspect)
            {
                _aspect = 1f;
            }
            else
            {
                // Example with the defaults: an aspect of 0.5 gives (0.5 - 0.4286) / 0.1339 ≈
                // 0.53.
                _aspect = (_cameraAspect - _minAspect) / (_maxAspect - _minAspect);
            }
        }

        private void SetOrthhoToAspect()
        {
            // Shrinks from MinApsectOrtho toward MaxAspectOrtho as the screen widens; with the
            // defaults and a blend of 0.53, 9 - 2 × 0.53 ≈ 7.93.
            _camera.orthographicSize = MinApsectOrtho - ((MinApsectOrtho - MaxAspectOrtho) * _aspect);
        }

        private void SetFovToAspect()
        {
            // Same blend for perspective: 85 - 10 × 0.53 ≈ 79.7 degrees with the defaults.
            _camera.fieldOfView = MinAspectFOV - ((MinAspectFOV - MaxAspectFOV) * _aspect);
        }

        private void UpdateCameraPosOrtho()
        {
            // The anchor's screen spot, as the UI camera sees it, is reused as a viewport point of
            // the game camera.
            Vector3 pos = _uiCamera.WorldToViewportPoint(_anchor.position);
            pos.z = 0f;

            Vector3 worldPos = _camera.ViewportToWorldPoint(pos);

            // Turns the depth gap to the grid top into a distance along the tilted view direction,
            // so the second projection lands at the grid top's depth.
            float newDistance = Mathf.Abs(worldPos.z - _gridTopOrtho.position.z) / Mathf.Cos(_camera.transform.eulerAngles.x * Mathf.Deg2Rad);

            pos.z = newDistance;
            worldPos = _camera.ViewportToWorldPoint(pos);

            // Only y changes: the camera moves by the gap between the grid top and the projected
            // anchor point.
            _camera.transform.position = new Vector3(_camera.transform.position.x, _camera.transform.position.y + (_gridTopOrtho.position.y - worldPos.y), _camera.transform.position.z);
            // Stored again because SetOrthhoToAspect just changed the size, so the next Update
            // sees no change.
            _lastOrthoSize = _camera.orthographicSize;
        }

        private void UpdateCameraRotFov()
        {
            Vector3 pos = _uiCamera.WorldToViewportPoint(_anchor.position);
            // Only the direction of the ray through the anchor is used, so this depth just picks a
            // point on it.
            pos.z = 5f;

            Vector3 worldPos = _camera.ViewportToWorldPoint(pos);

            float angle1;
            float angle2;

            float y = _camera.transform.position.y - worldPos.y;
            float z = _camera.transform.position.z - worldPos.z;
            // Angle of the anchor ray in the camera's y-z plane; angle2 below is the same for the
            // grid top.
            angle1 = Mathf.Atan2(y, z);

            y = _camera.transform.position.y - _gridTopFov.position.y;
            z = _camera.transform.position.z - _gridTopFov.position.z;
            angle2 = Mathf.Atan2(y, z);

            Vector3 angles = _camera.transform.eulerAngles;
            // DeltaAngle gives the shortest signed difference, so the pitch turns by the angle
            // between the two rays even across the 0/360 wrap.
            angles.x += Mathf.DeltaAngle(angle2 * Mathf.Rad2Deg, angle1 * Mathf.Rad2Deg);
            _camera.transform.eulerAngles = angles;
        }

        private void SetTestLine()
        {
            Vector3 pos = new Vector3(0.5f, 0f, 5f);
            Vector3 worldPos = Vector3.zero;

            int count = _testLine.positionCount;

            for (int i = 0; i < count; i++)
            {
                // Spreads the points evenly up the viewport's vertical centre line, 5 units from
                // the camera, from bottom to top.
                pos.y = i * 1f / (count - 1);
                worldPos = _camera.ViewportToWorldPoint(pos);
                _testLine.SetPosition(i, worldPos);
            }
        }

        private void SetLowerFOVLine()
        {
            // The line runs from the camera to the bottom centre of its view 20 units out, tracing
            // the lower edge of the view.
            Vector3 pos = new Vector3(0.5f, 0f, 20f);
            Vector3 worldPos = Vector3.zero;

            _lowerFOVLine.SetPosition(0, _camera.transform.position);

            worldPos = _camera.ViewportToWorldPoint(pos);
            _lowerFOVLine.SetPosition(1, worldPos);
        }
    }
}
