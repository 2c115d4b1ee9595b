/// <summary>
/// Opens the map and interface movies.
/// </summary>
public class PreloaderMC : Scaleform.Movie {
	private CameraMovie parent;
	private Scaleform.Value theMovie = null;
	public static PreloaderMC instance;
	public PreloaderMC(CameraMovie parent, Scaleform.SFManager sfmgr, Scaleform.SFMovieCreationParams cp)
		: base(sfmgr, cp) {
		this.parent = parent;
		this.SFMgr = sfmgr;
		instance = this;
	}

	// The loading screen is up: open the map and the windows behind it.
	public void OnRegisterSWFCallback(Scaleform.Value movieRef) {
		theMovie = movieRef;
		parent.CreateGameMC();
		parent.CreateUIMC();
	}

	/// <summary>
	/// Does nothing before registering or after Destroy.
	/// </summary>
	public void UIReady() {
		if (theMovie != null)
			theMovie.Invoke("UIReady");
	}

	public override void Destroy() {
		theMovie = null;
		base.Destroy();
	}
}
