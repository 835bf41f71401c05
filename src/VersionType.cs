using System.Reflection;

namespace TelteFen.Tools;

/// <summary>
/// Explicit values 0, 1 and 2 keep the numbering stable, so a stored or passed integer still maps
/// to the same member if members are reordered. AssemblyVersion drives runtime binding, whereas
/// InformationalVersion is free-form display text and may not parse as a version number, so callers
/// reading it should treat it as a string.
/// </summary>
public enum VersionType : int
{
	/// <summary>
	/// [AssemblyVersion] is the version that is used by the CLR (Common Language Runtime) to identify the assembly.  
	/// Its format is: Major.Minor.Build.Revision
	/// If the build or revision number is set to '*', the build number will be 
	/// set equal to the number of days since Jan 1st 2000 and the revision 
	/// will be equal to the number of seconds since midnight (divided by 2) local time.  
	/// This allows you to have an automatically incrementing build number and revision 
	/// assuming you publish your app at least once a day and update the 
	/// Major and Minor values when needed.
	/// </summary>
	AssemblyVersion = 0,

	/// <summary>
	/// [AssemblyInformationalVersion] is the version that can be displayed to the end user via the GUI 
	/// of your product.  The format is arbitrary and allows lettering, so you can date builds 
	/// with 3/2/07 or set beta or release level such as 1.0.1.134b or 1.0.1.134-beta.  
	/// Note that this value is only used for display purposes and not by the runtime to 
	/// establish identify of the assembly or for binding.
	/// </summary>
	InformationalVersion = 1,

	/// <summary>
	/// [FileVersion] is the version that Windows sees and displays when viewing the File Properties in Windows Explorer. 
	/// It is composed of the corresponding values from the [AssemblyVersion] property.
	/// Major.Minor.Day since Jan 1st 2000.[(seconds since mid /2)%10000]
	/// </summary>
	FileVersion = 2,
}
