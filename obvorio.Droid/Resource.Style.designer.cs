#pragma warning disable 1591

namespace obvorio.Droid {
	
	
	/// <summary>Class containing all references to your application resources.
	/// Resources allow you to access certain features by mapping them to static IDs.</summary>
	public partial class Resource {
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}

#pragma warning restore 1591
