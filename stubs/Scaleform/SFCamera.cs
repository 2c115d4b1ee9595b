// Stand-in for Scaleform (Autodesk's Flash renderer for Unity): the camera component that runs the movie manager each frame.
using System.Collections;
using UnityEngine;

namespace Scaleform
{
	public enum ScaleModeType { SM_NoScale, SM_ShowAll, SM_ExactFit, SM_NoBorder }

	public enum HitTestType { HitTest_Bounds, HitTest_Shapes, HitTest_ShapesNoInvisible }

	public class SFMovieCreationParams
	{
		public string MovieName;
		public int Depth;
		public ScaleModeType TheScaleModeType;
		public bool IsInitFirstFrame;
		public bool IsAutoManageViewport;
	}

	public class SFCamera : MonoBehaviour
	{
		public static SFManager SFMgr = new SFManager();

		public IEnumerator Start()
		{
			yield return null;
		}

		public void Update()
		{
			SFMgr.Update();
		}

		public virtual void OnGUI()
		{
		}

		// No licence check to keep: the key is only noted.
		public void SF_SetKey(string key)
		{
			Value.Journal.Add("SFCamera.SF_SetKey(\"" + key + "\")");
		}

		public void SF_SetTextureCount(int count)
		{
			Value.Journal.Add("SFCamera.SF_SetTextureCount(" + count + ")");
		}

		public static SFMovieCreationParams CreateMovieCreationParams(string swfName, int depth)
		{
			return new SFMovieCreationParams { MovieName = swfName, Depth = depth };
		}

		// Drops every movie and window: a new game in the same process.
		public static void Reset()
		{
			SFMgr = new SFManager();
			Value.Reset();
		}
	}
}
