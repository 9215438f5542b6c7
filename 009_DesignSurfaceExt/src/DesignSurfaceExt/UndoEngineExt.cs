namespace DesignSurfaceExt
{
	/// <summary>
	/// The undo service of the design surface extension, as IDesignSurfaceExt.GetUndoEngineExt
	/// returns it. Nothing implements the extension yet, so the service has no members.
	/// </summary>
	public class UndoEngineExt
	{
	}
}
