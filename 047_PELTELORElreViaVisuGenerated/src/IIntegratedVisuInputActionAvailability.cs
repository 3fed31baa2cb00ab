using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.IECCodeConverter;

namespace PELTELOR.ElreVia.VisuGenerated {

	/// <summary>
	/// Specifies the availability of a visualization input action.
	/// </summary>
	[RegisterIdentifiers(false)]
	public enum IIntegratedVisuInputActionAvailability {
		/// <summary>
		/// An integrated visualization input action is available on all targets without any limitations.
		/// </summary>
		[ReleasedEnumMember]
		Always,

		/// <summary>
		/// An integrated visualization input action is never available.
		/// </summary>
		[ReleasedEnumMember]
		Never,

		/// <summary>
		/// An integrated visualization input action is available on the active target visualization.
		/// </summary>
		[ReleasedEnumMember]
		Available,

		/// <summary>
		/// An integrated visualization input action is not available on the active target visualization.
		/// </summary>
		[ReleasedEnumMember]
		NotAvailable,

		/// <summary>
		/// An integrated visualization input action is available only on specified targets, but not on all.
		/// </summary>
		[ReleasedEnumMember]
		NotYetImplemented,

		/// <summary>
		/// Specifies that the input action Message property should contain a custom message, that is appended to the notification in the visualization manager dialog.
		/// </summary>
		[ReleasedEnumMember]
		WithDetailedMessage,

		/// <summary>
		/// The dedicated target visualization does not support the required feature.
		/// </summary>
		[ReleasedEnumMember]
		NotSupportedTargetVisuFeatureMessage,

		// Part 022's names: never available; available without monitoring; where the target supports visualization.
		NeverAvailable = Never,
		AvailableWithoutMonitoring = 7,
		AvailableWhenTargetSupportsVisualization = 8
	}
}
