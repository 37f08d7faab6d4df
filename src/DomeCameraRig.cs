/*
 * Positions a scene camera each frame in one of four modes: a fixed title shot, a wide orbit of
 * the whole dome, a fitted viewer shot, or a follow shot behind the player. Frame derives a
 * target, a base offset and an orthographic size from the dome dimensions or the player position.
 * It then applies the active View's pan, yaw, pitch and zoom, which ReadInput updates from mouse
 * and keyboard. Each non-title mode keeps its own View, so adjustments survive switching modes
 * until Reset. Drag state is shared across views and is cancelled when the mode changes, input is
 * disallowed or the pointer leaves the viewport.
 */
using UnityEngine;

namespace DomeShift
{
    internal sealed class DomeCameraRig
    {
        /// <summary>
        /// Base offset from target to camera for wide views; its direction sets the default heading
        /// and pitch, and FittedDomeSize projects along it.
        /// </summary>
        private static readonly Vector3 OverviewOffset = new Vector3(15f, 67f, -79f);

        /// <summary>
        /// Straight behind and above, giving base yaw 0 and base pitch atan2(16, 20), about 38.7
        /// degrees.
        /// </summary>
        private static readonly Vector3 FollowOffset = new Vector3(0f, 16f, -20f);

        /// <summary>
        /// The pitch limits bound the total pitch in degrees, not the stored offset; ZoomStep is
        /// the zoom factor per scroll notch.
        /// </summary>
        private const float MinimumPitch = 18f, MaximumPitch = 82f, OrbitSensitivity = .24f, ZoomStep = .85f;

        private readonly View followView = new View(), overviewView = new View(), viewerView = new View();

        private View activeView;

        /// <summary>
        /// Mouse button driving the current drag, or -1 when none is in progress.
        /// </summary>
        private int dragButton = -1;

        private Vector2 lastPointer;

        private bool panning;

        public void Reset()
        {
            followView.Reset(); overviewView.Reset(); viewerView.Reset();
            dragButton = -1;
        }

        public void Frame(Camera camera, DomeEnvironment profile, Transform environmentRoot, Transform player,
            bool title, bool overview, bool viewer, bool allowInput)
        {
            bool wideView = title || overview || viewer;
            // Title shots use no View, so they ignore input and user adjustments; viewer takes
            // precedence over overview.
            View view = title ? null : viewer ? viewerView : overview ? overviewView : followView;
            // Switching views cancels a drag so a held button does not carry its motion into
            // another view's state.
            if (!ReferenceEquals(activeView, view)) { activeView = view; dragButton = -1; }
            // The floor on aspect keeps the size divisions below finite for a zero-width viewport.
            float aspect = Mathf.Max(camera.aspect, .1f);
            Vector3 target;
            Vector3 offset;
            float optimalSize;
            if (wideView)
            {
                // The title shot slides the target left and widens the span to match, capped at
                // aspect * 9.
                float titleShift = title ? Mathf.Min(profile.Width * .18f, aspect * 9f) : 0f;
                target = environmentRoot.position + new Vector3(-titleShift, profile.RoofHeight * .23f, -1f);
                offset = OverviewOffset;
                float horizontalSpan = profile.Width * .5f + profile.Depth * .09f + 4.5f + titleShift;
                // The larger of a height-based fit and the horizontal span over aspect, so narrow
                // screens get a larger size to keep the width in frame.
                optimalSize = Mathf.Max(profile.Depth * .35f + profile.RoofHeight * .62f + 3f, horizontalSpan / aspect);
                if (viewer) optimalSize = Mathf.Max(optimalSize, FittedDomeSize(profile, aspect));
            }
            else
            {
                target = player.position + new Vector3(0f, .5f, 1.15f);
                offset = FollowOffset;
                // Example: at 16:9, 11.5 / 1.78 is about 6.5, so 9.4 applies; at aspect 1 the size
                // is 11.5.
                optimalSize = Mathf.Max(9.4f, 11.5f / aspect);
            }
            if (view == null)
            {
                dragButton = -1;
                camera.transform.SetPositionAndRotation(target + offset, Quaternion.LookRotation(-offset));
                camera.orthographicSize = optimalSize;
                return;
            }
            // Heading and elevation of the direction from camera to target; the user's yaw and
            // pitch are offsets from these.
            float baseYaw = Mathf.Atan2(-offset.x, -offset.z) * Mathf.Rad2Deg;
            float basePitch = Mathf.Atan2(offset.y, new Vector2(offset.x, offset.z).magnitude) * Mathf.Rad2Deg;
            if (allowInput && Application.isFocused)
                ReadInput(camera, view, baseYaw, basePitch, optimalSize, wideView);
            else dragButton = -1;
            // Pan is clamped after input each frame: to 57% of width and depth in wide views, to 7
            // units either way when following.
            Vector2 limits = wideView ? new Vector2(profile.Width * .57f, profile.Depth * .57f) : Vector2.one * 7f;
            view.Pan.x = Mathf.Clamp(view.Pan.x, -limits.x, limits.x);
            view.Pan.y = Mathf.Clamp(view.Pan.y, -limits.y, limits.y);
            target += new Vector3(view.Pan.x, 0f, view.Pan.y);
            float orbitPitch = basePitch + view.PitchOffset;
            Quaternion orientation = Quaternion.Euler(orbitPitch, baseYaw + view.Yaw, 0f);
            float orbitSize = optimalSize * view.Zoom;
            // Distance does not change an orthographic image; it grows with size and shallower
            // pitch, is capped at 48% of the far clip plane, and never drops below the base offset
            // length.
            float fixedDistance = orbitSize / Mathf.Sin(orbitPitch * Mathf.Deg2Rad) + 4f;
            float distance = Mathf.Max(offset.magnitude, Mathf.Min(fixedDistance, camera.farClipPlane * .48f));
            camera.transform.SetPositionAndRotation(target - orientation * Vector3.forward * distance, orientation);
            camera.orthographicSize = orbitSize;
        }

        /// <summary>
        /// Size needed to fit a dome apex point seen along OverviewOffset: the horizontal
        /// projection over aspect against the vertical projection, which includes the target
        /// height, each with a margin.
        /// </summary>
        private static float FittedDomeSize(DomeEnvironment profile, float aspect)
        {
            float apexX = profile.Width * .5534884f, apexZ = profile.Depth * .58125f;
            float heading = Mathf.Atan2(OverviewOffset.x, -OverviewOffset.z);
            float pitch = Mathf.Atan2(OverviewOffset.y, new Vector2(OverviewOffset.x, OverviewOffset.z).magnitude);
            float projectedX = apexX * Mathf.Cos(heading) + apexZ * Mathf.Sin(heading);
            float verticalProjection = (apexZ * Mathf.Cos(heading) + apexX * Mathf.Sin(heading)) * Mathf.Sin(pitch) +
                (profile.RoofHeight * .23f + 1.4f) * Mathf.Cos(pitch);
            return Mathf.Max((projectedX + 2.5f) / aspect, verticalProjection + 2f);
        }

        private void ReadInput(Camera camera, View view, float baseYaw, float basePitch, float baseSize, bool wideView)
        {
            // Home restores only the current view's defaults.
            if (Input.GetKeyDown(KeyCode.Home)) { view.Reset(); dragButton = -1; return; }
            Vector2 pointer = Input.mousePosition;
            if (!camera.pixelRect.Contains(pointer)) { dragButton = -1; return; }
            float scroll = Input.mouseScrollDelta.y;
            if (scroll != 0f)
            {
                // Each notch multiplies zoom by 0.85, so scrolling up shrinks the size; from zoom
                // 1, one notch up gives 0.85 and one down about 1.18.
                float requested = view.Zoom * Mathf.Pow(ZoomStep, Mathf.Clamp(scroll, -8f, 8f));
                view.Zoom = Mathf.Clamp(requested, wideView ? .18f : .42f, wideView ? 2.25f : 2.1f);
            }
            // Middle drag always pans; right drag orbits, or pans with Shift. The press frame only
            // records the pointer, so motion starts on the next frame.
            if (Input.GetMouseButtonDown(2)) { BeginDrag(2, pointer, true); return; }
            if (Input.GetMouseButtonDown(1)) { BeginDrag(1, pointer, Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)); return; }
            if (dragButton < 0 || !Input.GetMouseButton(dragButton)) { dragButton = -1; return; }
            Vector2 delta = pointer - lastPointer;
            lastPointer = pointer;
            if (panning)
            {
                Quaternion orientation = Quaternion.Euler(0f, baseYaw + view.Yaw, 0f);
                float pitch = (basePitch + view.PitchOffset) * Mathf.Deg2Rad;
                // World units per pixel: the visible height, twice the size, over the pixel
                // height.
                float worldPerPixel = baseSize * view.Zoom * 2f / Mathf.Max(camera.pixelHeight, 1);
                // Vertical screen motion is divided by sin(pitch) to undo ground foreshortening;
                // the result is subtracted so the ground follows the pointer.
                Vector3 movement = orientation * new Vector3(delta.x, 0f, delta.y / Mathf.Sin(pitch));
                view.Pan -= new Vector2(movement.x, movement.z) * worldPerPixel;
            }
            else
            {
                // Orbit speed is normalised to a 720-pixel-high viewport; at 1080 pixels the scale
                // is about 0.67.
                float scale = Mathf.Clamp(720f / Mathf.Max(camera.pixelHeight, 1), .45f, 1.6f);
                // Wraps yaw into [-180, 180).
                view.Yaw = Mathf.Repeat(view.Yaw + delta.x * OrbitSensitivity * scale + 180f, 360f) - 180f;
                float totalPitch = basePitch + view.PitchOffset + delta.y * OrbitSensitivity * scale;
                // Pitch is clamped as a total, then stored relative to the base pitch.
                view.PitchOffset = Mathf.Clamp(totalPitch, MinimumPitch, MaximumPitch) - basePitch;
            }
        }

        private void BeginDrag(int button, Vector2 pointer, bool pan)
        { dragButton = button; lastPointer = pointer; panning = pan; }

        /// <summary>
        /// Per-mode adjustments: Pan in world x/z units, Yaw and PitchOffset in degrees, Zoom as a
        /// multiplier on the computed size.
        /// </summary>
        private sealed class View
        {
            public Vector2 Pan;
            public float Yaw, PitchOffset, Zoom = 1f;

            public void Reset() { Pan = Vector2.zero; Yaw = 0f; PitchOffset = 0f; Zoom = 1f; }
        }
    }
}
