using System.Text;

using TelreVo.Multiplayer.Bluetooth;

namespace TelreVo.Multiplayer
{
	/// <summary>
		///	Class represeting a network peer 
		/// </summary>
		public abstract class NetworkDevice
		{
			///<summary ='Constructor'>
			/// Constructor
			///</summary>
			protected NetworkDevice()
			{
			}	// End of Constructor NetworkDevice
	 
			///<summary ='DeviceId'>
			/// Get or Set device unique identifier
			///</summary>
			public string DeviceId
			{
				// No checks are made here; the id may be null, which prints as empty in ToString.
				get;
				set;
			}	// End of Property DeviceId

			///<summary ='DeviceName'>
			/// Get or Set device name
			///</summary>
			public string DeviceName
			{
				get;
				set;
			}	// End of Property DeviceName

			///<summary ='DeviceAddr'>
			/// Get or Set device mac address
			///</summary>
			public string DeviceAddr
			{
				get;
				set;
			}	// End of DeviceAddr

			///<summary ='ConnectionState'>
			/// Get or set connection state
			///</summary>
			public BtManager.ECONNECTION_STATE ConnectionState
			{
				get;
				set;
			}	// End of Property ConnectionState
			
			
			///<summary ='BroadcastData'>
			/// Get or set broadcast data 
			///</summary>
			public byte[] BroadcastData
			{
				get;
				set;
			}	// End of Property BroadcastData

			
			///<summary ='ToString'>
			/// Overrrides default to string
			///</summary>
			///<returns>
			/// Returns a string representing this class
			///</returns>
			public override string ToString()
			{								
				// Create string builder
				StringBuilder strBuilder = new StringBuilder();

				// DeviceName is left out of the summary, so two devices are told apart only by
				// their id and address.
				strBuilder.Append ("NetworkDevice:");
				strBuilder.Append ("<" + DeviceId);
				strBuilder.Append ("/" + DeviceAddr + ">");
				// The state is written as its integer value rather than its enum name, so reading
				// a log needs the ECONNECTION_STATE numbering.
				strBuilder.Append (" (" + (int)ConnectionState + ")");
				
				// A null or empty payload skips the " = ..." part entirely, so an unset
				// BroadcastData does not reach the string helper.
				if (BroadcastData != null && BroadcastData.Length > 0)
					strBuilder.Append (" = " + BtStreamHelper.GetString (BroadcastData));

				return strBuilder.ToString ();
			}	// End of ToString
		}	// End of Class NetworkDevice
}
