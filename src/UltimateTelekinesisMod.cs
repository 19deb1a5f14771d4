/*
 * Lets the right VR controller pick up a physics body it points at, hold it floating ahead of the
 * hand, and then drop or fling it. Each frame, OnUpdate re-reads the controller and main camera,
 * turns trigger and grip presses into one-frame press events, and sends them to grab, release or
 * throw. While a body is held, it is steered by writing its velocity toward a point in front of
 * the hand. The held body and its saved gravity flag are shared state, and every way of letting go
 * passes through RestoreGravityAndClear.
 */
using MelonLoader;
using UnityEngine;
using UnityEngine.XR;

[assembly: MelonInfo(typeof(UltimateTelekinesis2.UltimateTelekinesisMod), "UltimateTelekinesis2", "2.0.0", "")]

namespace UltimateTelekinesis2
{
    public sealed class UltimateTelekinesisMod : MelonMod
    {
        private const float MaxRange = 18.0f;
        private const float HoldDistance = 3.5f;
        private const float FollowStrength = 12.0f;
        private const float MaxFollowSpeed = 12.0f;
        private const float ThrowSpeed = 12.0f;
        private const float CastRadius = 0.08f;

        /// <summary>
        /// A struct handle. While invalid, RefreshController fetches it again each frame, so a
        /// controller that connects later is picked up.
        /// </summary>
        private InputDevice _rightController;
        private bool _previousTrigger;
        private bool _previousGrip;
        private Rigidbody _heldBody;
        /// <summary>
        /// Saved at grab time so that letting go restores the body's own setting rather than
        /// forcing gravity on.
        /// </summary>
        private bool _originalUseGravity;
        /// <summary>
        /// Set once and never cleared, so the missing-controller warning appears at most once per
        /// session.
        /// </summary>
        private bool _loggedControllerWarning;
        private Transform _cameraTransform;

        public override void OnInitializeMelon()
        {
            MelonLogger.Msg("Initialized. Right trigger grabs/releases; right grip throws.");
        }

        public override void OnUpdate()
        {
            RefreshController();

            // Input is skipped here, and a held body gets no steering, so it keeps its last
            // velocity with gravity still off.
            if (!_rightController.isValid)
            {
                if (!_loggedControllerWarning)
                {
                    MelonLogger.Warning("Right XR controller not detected. Check headset/controller tracking.");
                    _loggedControllerWarning = true;
                }

                return;
            }

            _rightController.TryGetFeatureValue(CommonUsages.triggerButton, out bool triggerPressed);
            _rightController.TryGetFeatureValue(CommonUsages.gripButton, out bool gripPressed);

            // A press counts only on the frame the button goes from up to down, so holding the
            // trigger does not toggle grab and release every frame. A failed read leaves the value
            // false, which counts as not pressed.
            bool triggerDown = triggerPressed && !_previousTrigger;
            bool gripDown = gripPressed && !_previousGrip;

            if (triggerDown)
            {
                if (_heldBody == null)
                {
                    TryGrab();
                }
                else
                {
                    ReleaseHeld();
                }
            }

            // Checked after the trigger, so a grab and a grip press in the same frame throw at
            // once, while a trigger release makes this test fail.
            if (gripDown && _heldBody != null)
            {
                ThrowHeld();
            }

            _previousTrigger = triggerPressed;
            _previousGrip = gripPressed;

            if (_heldBody != null)
            {
                UpdateHeldObject();
            }
        }

        private void RefreshController()
        {
            if (!_rightController.isValid)
            {
                _rightController = InputDevices.GetDeviceAtXRNode(XRNode.RightHand);
            }

            // Read every frame because the main camera can change. If none is found, the last
            // transform is kept.
            Camera headCamera = Camera.main;
            if (headCamera != null)
            {
                _cameraTransform = headCamera.transform;
            }
        }

        private bool TryGetHandPose(out Vector3 worldPosition, out Quaternion worldRotation)
        {
            worldPosition = Vector3.zero;
            worldRotation = Quaternion.identity;

            if (!_rightController.isValid)
            {
                return false;
            }

            if (!_rightController.TryGetFeatureValue(CommonUsages.devicePosition, out Vector3 localPosition))
            {
                return false;
            }

            if (!_rightController.TryGetFeatureValue(CommonUsages.deviceRotation, out Quaternion localRotation))
            {
                return false;
            }

            // Hand poses come in tracking space; the head camera's parent is taken as that space,
            // and a camera with no parent is tracked in the world itself.
            if (_cameraTransform == null)
            {
                return false;
            }

            Transform trackingSpace = _cameraTransform.parent;
            // TransformPoint applies the parent's position, rotation and scale. Rotation composes
            // the parent's world rotation with the local one.
            worldPosition = trackingSpace != null ? trackingSpace.TransformPoint(localPosition) : localPosition;
            worldRotation = trackingSpace != null ? trackingSpace.rotation * localRotation : localRotation;
            return true;
        }

        private void TryGrab()
        {
            if (!TryGetHandPose(out Vector3 origin, out Quaternion rotation))
            {
                MelonLogger.Warning("Could not read right-hand pose.");
                return;
            }

            Vector3 direction = rotation * Vector3.forward;
            // The 0.08 m sphere thickens the aim ray for easier targeting. Trigger colliders are
            // ignored.
            if (!Physics.SphereCast(origin, CastRadius, direction, out RaycastHit hit, MaxRange, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                MelonLogger.Msg("No object hit.");
                return;
            }

            Rigidbody body = hit.rigidbody;
            // Kinematic bodies are refused because the velocity writes below would not move them.
            if (body == null || body.isKinematic)
            {
                MelonLogger.Msg("Target has no movable Rigidbody.");
                return;
            }

            _heldBody = body;
            _originalUseGravity = body.useGravity;
            // With gravity off and motion zeroed, the body stops where it is and only the follow
            // code moves it.
            body.useGravity = false;
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
            MelonLogger.Msg($"Grabbed: {body.name}");
        }

        private void UpdateHeldObject()
        {
            if (_heldBody == null)
            {
                return;
            }

            if (!TryGetHandPose(out Vector3 origin, out Quaternion rotation))
            {
                return;
            }

            Vector3 target = origin + (rotation * Vector3.forward * HoldDistance);
            Vector3 toTarget = target - _heldBody.worldCenterOfMass;
            // Speed is proportional to the gap, then capped. For example, 0.5 m off gives 6 m/s,
            // and 2 m off gives 24, which is clamped to 12.
            Vector3 desiredVelocity = Vector3.ClampMagnitude(toTarget * FollowStrength, MaxFollowSpeed);

            // The blend factor deltaTime × 10 is about 0.17 per frame at 60 fps, so velocity eases
            // toward the goal. It clamps to 1 on long frames.
            _heldBody.velocity = Vector3.Lerp(_heldBody.velocity, desiredVelocity, Mathf.Clamp01(Time.deltaTime * 10.0f));
            // Spin is damped toward zero more gently, with a factor of 4.
            _heldBody.angularVelocity = Vector3.Lerp(_heldBody.angularVelocity, Vector3.zero, Mathf.Clamp01(Time.deltaTime * 4.0f));
        }

        private void ThrowHeld()
        {
            if (_heldBody == null)
            {
                return;
            }

            // If the pose cannot be read, the body keeps its current velocity and is simply let
            // go.
            if (TryGetHandPose(out _, out Quaternion rotation))
            {
                // Replaces the velocity outright with 12 m/s along the pointing direction. Hand
                // motion is not added.
                _heldBody.velocity = rotation * Vector3.forward * ThrowSpeed;
            }

            RestoreGravityAndClear();
            MelonLogger.Msg("Thrown.");
        }

        private void ReleaseHeld()
        {
            RestoreGravityAndClear();
            MelonLogger.Msg("Released.");
        }

        private void RestoreGravityAndClear()
        {
            // Unity's null check is also true for a destroyed object, so a body destroyed while
            // held is skipped.
            if (_heldBody != null)
            {
                _heldBody.useGravity = _originalUseGravity;
            }

            _heldBody = null;
        }

        public override void OnDeinitializeMelon()
        {
            // On unload, a body still held gets its gravity back.
            RestoreGravityAndClear();
        }
    }
}
