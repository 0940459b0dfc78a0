// Stand-in for the maker's NGPS library (Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan): the change comment written with a versioned inspection-plan change.
using System;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan {
	public static class VersionInfoCommentGenerator {
		/// <summary>Without server security the server doesn't know the user, so the local user name goes into the comment.</summary>
		public static string AddUsernameToVersionInfoComment(DatabaseConnection connection, bool securityEnabled, string comment) {
			if (securityEnabled)
				return comment;
			return string.IsNullOrEmpty(comment) ? Environment.UserName : Environment.UserName + ": " + comment;
		}
	}
}
