/// <summary>
/// Debugging screen. Requested by Art to debug items on Unity.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Used by MenuManager by instance through reflection.")]
public class DebugScreen : MenuScreen {
    //------------------------------------------------------------------------//
    // GENERIC METHODS														  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Called after the menu screen instance has been loaded.
    /// </summary>
    protected override void OnInit() {
    }

    /// <summary>
    /// Called after the screen has shown.
    /// </summary>
    /// <param name="param">Screen parameters.</param>
    protected override void OnShow(string[] param) {
    }

	/// <summary>
	/// Empty override; the screen keeps no state to release on hide.
	/// </summary>
	protected override void OnHide() {
	}

    //------------------------------------------------------------------------//
    // CALLBACKS															  //
    //------------------------------------------------------------------------//
    /// <summary>
    /// Some button has been pressed.
    /// </summary>
    /// <param name="name">The button that has been pressed.</param>
    protected override void OnButtonClicked(string name) {
    }
}
