using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Linq;
using System.Collections.Generic;
using GarreLix.RDB.Data.MembershipPlus;

namespace GarreLix.RDB.Data.MembershipPlus {
	/// <summary>
	/// WCF client for the database-level service, used to sign in. It follows the same error
	/// routing as the other proxies.
	/// </summary>
	public class MembershipPlusServiceProxy : System.ServiceModel.ClientBase <IMembershipPlusService2>, IMembershipPlusService2 {
		/// <summary>
		/// When set, this receives every failure, and the failing call returns null.
		/// When left null, failures are rethrown wrapped in a new exception.
		/// </summary>
		public Action<Exception> DelHandleError  = null;

		/// <summary>
		/// Uses the client endpoint configuration named "HTTP".
		/// </summary>
		public MembershipPlusServiceProxy(): base("HTTP") {
		}

		public MembershipPlusServiceProxy(string svcConfig): base(svcConfig) {
		}

		public MembershipPlusServiceProxy(Binding binding, EndpointAddress remoteAddress): base(binding, remoteAddress) {
		}

		public CallContext SignInService(CallContext cntx, CallerCredentials credentials) {
			try{ return Channel.SignInService(cntx, credentials); }
			catch(Exception e){ HandleError(e); return null;} 
		}

		/// <summary>
		/// The rethrown exception keeps the service failure as its InnerException. With a handler
		/// installed, nothing propagates to the caller.
		/// </summary>
		private void HandleError(Exception ex) {
			if (DelHandleError != null)  DelHandleError(ex);
			else throw new Exception ("server exception", ex);
		}
	}
}
