/*
 * Frames one or more models in a camera. It sets the field of view from the combined bounds of
 * their skinned mesh renderers and moves the camera up or down to the height of the bounds'
 * centre. Only SkinnedMeshRenderer components count, so objects without one give zero-size bounds
 * and the default zoom of 40.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Wellatec.Ardent.Utils
{
	public static class CameraZoomUtils
	{
		public const float DefaultZoom = 40.0f;
		
		public static void ZoomCameraToFitObject(Camera _camera, GameObject _object)
		{
			ZoomCameraToFitObject(_camera, new List<GameObject> {_object});
		}

		public static void ZoomCameraToFitObject(Camera _camera, List<GameObject> _objects)
		{
			if (_camera == null)
			{
				Debug.LogWarning("Couldn't Find Model Camera");
				return;
			}
			var bounds    = GetChildRendererBounds(_objects);
			// Distance is measured to the world origin, not to the bounds centre, minus half the
			// depth of the bounds.
			var dist      = Vector3.Distance(_camera.transform.position, Vector3.zero) - bounds.extents.z;
			var objectSize = bounds.size.y >= bounds.size.x ? bounds.size.y : bounds.size.x;
			if (bounds.size == Vector3.zero)
			{
				_camera.fieldOfView = DefaultZoom;
			}
			else
			{
				// Uses the larger of width and height. Example: a size of 2 at a distance of 10
				// gives atan(0.1) ≈ 5.71°, and times 2.5 that is a field of view of about 14.3°.
				_camera.fieldOfView = 2.5f * Mathf.Atan(objectSize * 0.5f/   dist) * Mathf.Rad2Deg;
			}
			// Only y changes: the camera keeps its x and z and lines up vertically with the bounds
			// centre.
			_camera.transform.position = new Vector3(_camera.transform.position.x, bounds.center.y, _camera.transform.position.z);
		}
		
		public static Bounds GetRendererBounds(GameObject _objectForBounds)
		{
			List<Renderer> renderers = new List<Renderer>();
			Bounds totalBounds;
			Renderer[] childRenderers = _objectForBounds.GetComponentsInChildren<SkinnedMeshRenderer>();
			if (childRenderers.Length > 0)
			{
				renderers.AddRange(childRenderers);
			}
			if (renderers.Count > 0)
			{
				totalBounds = renderers[0].bounds;
				for (int i = 1; i < renderers.Count; i++)
				{
					totalBounds.Encapsulate(renderers[i].bounds);
				}
				return totalBounds;	
			}
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		
		/// <summary>
		/// Encapsulate grows the first renderer's bounds to cover each later one. With no
		/// renderers, a zero-size bounds at the origin is returned, which ZoomCameraToFitObject
		/// treats as empty.
		/// </summary>
		public static Bounds GetChildRendererBounds(List<GameObject> _objectsForBounding)
		{
			var renderers = new List<Renderer>();
			Bounds totalBounds;
			
			foreach (var obj in _objectsForBounding)
			{
				var childRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
				if (childRenderers.Length > 0)
				{
					renderers.AddRange(childRenderers);
				}
			}
			
			if (renderers.Count > 0)
			{
				totalBounds = renderers[0].bounds;
				for (int i = 1; i < renderers.Count; i++)
				{
					totalBounds.Encapsulate(renderers[i].bounds);
				}
				return totalBounds;	
			}
			return new Bounds(Vector3.zero, Vector3.zero);
		}
	}
}
