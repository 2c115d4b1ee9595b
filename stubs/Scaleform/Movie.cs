// Stand-in for Scaleform (Autodesk's Flash renderer for Unity): a Flash movie; nothing is drawn, its root is made when the manager registers it.
namespace Scaleform
{
	public class Movie
	{
		public SFManager SFMgr;
		internal SFMovieCreationParams CreationParams;

		public Movie(SFManager sfmgr, SFMovieCreationParams cp)
		{
			SFMgr = sfmgr;
			CreationParams = cp;
			sfmgr.pending.Add(this);
		}

		internal string Name { get { return GetType().Name; } }

		public void SetFocus(bool focus)
		{
			Value.Journal.Add(Name + ".SetFocus(" + (focus ? "true" : "false") + ")");
		}

		public Value CreateObject(string className, params object[] args)
		{
			return Value.Fresh(Name, className);
		}

		public Value CreateValue(object o)
		{
			return Value.From(o, Name + ".value", Name);
		}

		// Nothing is drawn, so nothing is hit.
		public bool DoHitTest(float x, float y, HitTestType type)
		{
			return false;
		}

		/// <summary>
		/// Does nothing and leaves hit as passed in; Scaleform hands the mouse event to the movie.
		/// </summary>
		public void HandleMouseEvent(float x, float y, int icase, int buttonType, int mouseIndex, ref bool hit)
		{
		}

		public virtual void Destroy()
		{
			SFMgr.pending.Remove(this);
			SFMgr.movies.Remove(this);
		}
	}
}
