// This script allows you to attach objects (such as 3D cubes) to the corners
// of the screen. The objects will stay in place even if the camera position or
// rotation changes.

using UnityEngine;
using OBDALIA.ObjectRegistry;

namespace OBDALIA.Utils
{

    /// <summary>
    /// Places the object at a viewport anchor (a corner, an edge midpoint or the centre), projected
    /// onto a camera-facing plane through the object's own position.
    /// </summary>
    [System.Serializable]
    [ExecuteInEditMode]
    public class AnchorToCamera : MonoBehaviour
    {
        #region PUBLIC MEMBERS

        /// <summary>
        /// Camera, the image will anchor to.
        /// </summary>
        public Camera ReferenceCamera;

        /// <summary>
        /// Anchoring behavior per screen resolution.
        /// If TRUE, will anchor every time resolution changes.
        /// If FALSE, the object anchors once (on awake/enable) and ignores any resolution changes.
        /// </summary>
        public bool ApplyAnchorOnResolutionChange = true;
        #endregion // PUBLIC_MEMBERS


        #region PRIVATE_MEMBERS

        /// <summary>
        /// These are serialized so that a computed anchor persists in the scene and in edit mode.
        /// </summary>
        [SerializeField] Vector2 _anchorCoords;
        [SerializeField] AnchorPosition _anchorPosition;
        [SerializeField] Vector3 _worldAnchorPoint;
        public Ray anchorRay;
        public Vector3 nearPlanePoint;
        #endregion // PRIVATE_MEMBERS

        #region GETTERS_SETTERS
        /// <summary>
        /// Gets the anchor coordinates.
        /// </summary>
        public Vector2 AnchorCoords
        {
            get { return _anchorCoords; }
            private set { _anchorCoords = value; }
        }

        /// <summary>
        /// Gets the anchor position.
        /// </summary>
        public AnchorPosition AnchorPosition
        {
            get { return _anchorPosition; }
            private set { _anchorPosition = value; }
        }

        /// <summary>
        /// Gets world anchor point.
        /// </summary>
        public Vector3 WorldAnchorPoint
        {
            get { return _worldAnchorPoint; }
            private set { _worldAnchorPoint = value; }
        }
        #endregion


        #region PUBLIC_METHODS
        /// <summary>
        /// Copies object's settings from another AnchorToCamera instance.
        /// </summary>
        /// <param name="copyFrom">AnchorToCamera instance, that settings will be copied from.</param>
        public void CopySettingsFromScript(AnchorToCamera copyFrom)
        {
            ReferenceCamera = copyFrom.ReferenceCamera;
            // The computed world point is copied as well, so ApplyAnchorSettings can place this
            // object without recomputing. That point was worked out against the source object's
            // plane.
            AnchorCoords = copyFrom.AnchorCoords;
            AnchorPosition = copyFrom.AnchorPosition;
            WorldAnchorPoint = copyFrom.WorldAnchorPoint;
            ApplyAnchorOnResolutionChange = copyFrom.ApplyAnchorOnResolutionChange;
        }

        #endregion // PUBLIC_METHODS


        #region MONOBEHAVIOUR_METHODS
        void OnEnable ()
        {
            // The subscription is decided at enable time, so changing
            // ApplyAnchorOnResolutionChange afterwards only matters on the next enable. Removing a
            // handler that was never added is harmless, so OnDisable does not check the flag.
            if (ApplyAnchorOnResolutionChange)
            {
                global::ScreenResolutionMonitor.OnResolutionChanged += OnScreenResolutionChanged;
            }
        }

        void OnDisable ()
        {
            global::ScreenResolutionMonitor.OnResolutionChanged -= OnScreenResolutionChanged;
        }
        #endregion // MONOBEHAVIOUR_METHODS


        #region PRIVATE_METHODS

        public void DetermineWorldAnchorPoint(AnchorPosition anchorPos)
        {
            // Exit if reference camera is default
            if(null == ReferenceCamera) { return; }

            // The order matters because the coordinates come from the position and the world point
            // comes from the coordinates.
            AnchorPosition = anchorPos;
            AnchorCoords = ConvertAnchorEnumToVector2(AnchorPosition);
            // The plane passes through this object's current position, so calling this after the
            // object has moved gives a different point.
            WorldAnchorPoint = RaycastToPlane(AnchorCoords);
        }

        public Vector3 RaycastToPlane(Vector2 anchorCoords)
        {
            Vector3 worldAnchorPoint = Vector3.zero;

            if(ReferenceCamera == null) {
                return worldAnchorPoint;
            }

            Vector3 nearPlanePoint = ReferenceCamera.ViewportToWorldPoint(
                new Vector3(
                    anchorCoords.x, 
                    anchorCoords.y, 
                    ReferenceCamera.nearClipPlane
                )
            );

            // The plane faces the camera through the object, so the object keeps its depth from
            // the camera.
            Plane eyePlane = new Plane(-ReferenceCamera.transform.forward, transform.position);

            float rayDistance = 0.0f;
            Ray anchorRay = ReferenceCamera.ViewportPointToRay(new Vector3(anchorCoords.x, anchorCoords.y));
			// If the ray misses the plane (parallel to it or behind the camera), the result stays
			// Vector3.zero, the world origin, just as it does when there is no camera.
			if (eyePlane.Raycast (anchorRay, out rayDistance)) {
				 // The hit is rebuilt from the near-plane point plus the hit distance along the
				 // ray direction.
				 worldAnchorPoint = anchorRay.direction
				* rayDistance + nearPlanePoint;

            }

            return worldAnchorPoint;
        }

        /// <summary>
        /// Updates anchor position according to the current device orientation.
        /// </summary>
        public void ApplyAnchorSettings()
        {
            // Exit if no reference camera
            if(null == ReferenceCamera)  { return; }

            // This only moves the object to the stored point, so DetermineWorldAnchorPoint must
            // run first for a fresh result.
            transform.position = WorldAnchorPoint;
        }

        /// <summary>
        /// Callback for screen change event. Triggered when screen is rotated, new resolution is applied, etc.
        /// </summary>
        void OnScreenResolutionChanged(Resolution newResolution)
        {
            // Recomputes the point from the stored AnchorPosition before moving, so rotation or
            // resize re-anchors to the same spot.
            DetermineWorldAnchorPoint(AnchorPosition);
            ApplyAnchorSettings();
        }
        #endregion // PRIVATE_METHODS

        #region Static Behaviors
        // Get anchor coordinates from enum
        public static Vector2 ConvertAnchorEnumToVector2(AnchorPosition anchorPos)
        {
            // Viewport (0,0) is bottom-left and (1,1) is top-right. An unlisted value falls back
            // to bottom-left.
            Vector2 anchorCoords = Vector2.zero;
            switch(anchorPos)
            {
                case AnchorPosition.TOP_LEFT:
                    anchorCoords = new Vector2(0f, 1f);
                    break;
                case AnchorPosition.TOP_CENTER:
                    anchorCoords = new Vector2(0.5f, 1f);
                    break;
                case AnchorPosition.TOP_RIGHT:
                    anchorCoords = new Vector2(1f, 1f);
                    break;
                case AnchorPosition.CENTER_LEFT:
                    anchorCoords = new Vector2(0f, 0.5f);
                    break;
                case AnchorPosition.CENTER:
                    anchorCoords = new Vector2(0.5f, 0.5f);
                    break;
                case AnchorPosition.CENTER_RIGHT:
                    anchorCoords = new Vector2(1f, 0.5f);
                    break;
                case AnchorPosition.BOTTOM_LEFT:
                    anchorCoords = new Vector2(0f, 0f);
                    break;
                case AnchorPosition.BOTTOM_CENTER:
                    anchorCoords = new Vector2(0.5f, 0f);
                    break;
                case AnchorPosition.BOTTOM_RIGHT:
                    anchorCoords = new Vector2(1f, 0f);
                    break;
            }
            return anchorCoords;
        }
        #endregion // Static Behaviors
    }

}
