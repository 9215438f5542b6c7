using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

namespace DesignSurfaceExt
{
	/// <summary>
	/// Provides convenient access to a design surface and to the services 
	/// added by the extension.
	/// </summary>
	public interface IDesignSurfaceExt
	{
		/// <summary>
		/// Creates the root component of the design surface.
		/// </summary>
		IComponent CreateRootComponent(Type controlType, Size controlSize);

		/// <summary>
		/// Adds a new instance of the specified type to this document.
		/// </summary>
		Control CreateControl(Type controlType, Size controlSize, Point controlLocation);

		/// <summary>
		/// Returns the undo service provided by this UndoEngineExt class.
		/// </summary>
		UndoEngineExt GetUndoEngineExt();

		/// <summary>
		/// Returns the designer host.
		/// </summary>
		IDesignerHost GetIDesignerHost();

		/// <summary>
		/// Returns the instance of the current active design surface view.
		/// </summary>
		Control GetView();
	}
}
