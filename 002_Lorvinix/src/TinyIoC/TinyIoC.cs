#pragma warning disable 1591

namespace TinyIoC
{
    using System;
    

	/// <summary>
	/// Defines behavior when someone tries to register an interface that is already registered.
	/// </summary>
	public enum DuplicateImplementationActions
	  {
	      /// <summary>
	      /// Register this type as the default implementation.
	      /// </summary>
	      RegisterSingle,

		    /// <summary>
		    /// Register this type, but ignore when the default implementation is requested.
		    /// </summary>
		    RegisterMultiple,

		    /// <summary>
		    /// Throw a DuplicateTypeRegistrationException.
		    /// </summary>
		    Fail,
	  }

	/// <summary>
	/// Defines resolution behavior when a named resolution fails
	/// </summary>
	public enum NamedResolutionFailureActions
	{
		  /// <summary>
		  /// Attempt unnamed resolution of the type
		  /// </summary>
		  AttemptUnnamedResolution,

		  /// <summary>
		  /// Fail resolution
		  /// </summary>
		  Fail,
	}

	/// <summary>
	/// Defines the actions to take when an unregistered type is resolved.
	/// </summary>
	public enum UnregisteredResolutionActions
	{
        /// <summary>
        /// Automatically register the type if it is a concrete type. Otherwise try resolving it as an automatic factory with a ResolutionException if resolution fails.
        /// </summary>
        AttemptResolve,

        /// <summary>
        /// Attempt to automatically register the type if it is a concrete type. Otherwise fail and throw a ResolutionException.
        /// </summary>
        Fail,

		    /// <summary>
		    /// Only registered types and Func<> with concrete types are permitted
		    /// </summary>
		    GenericsOnly,
	}
}

#pragma warning restore 1591
