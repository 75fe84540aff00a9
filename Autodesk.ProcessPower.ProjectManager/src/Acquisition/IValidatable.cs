/*
 * Declares validation contracts: one validates an object alone; the other validates against a
 * project and may return null.
 */
using System;

namespace Autodesk.ProcessPower.ProjectManager.Acquisition
{
	[Flags]
	public enum ValidationOptions
	{
		Default = 0,
		Writable = 1 << 0
	}

	public interface IValidatable
	{
		bool Validate(ValidationOptions options);
	}

	public interface IProjectValidatable
	{
		bool? Validate(Project context, ValidationOptions options);
	}
}
