using System;
using System.Collections;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor
{
	//Vergleichsfunktion für die UserGroupNodes, wenn man nach Namen sortieren möchte (Gruppen vor Benutzern)
	internal class UserGroupNodeComparer : IComparer
	{
		//Von IComparer geerbte Methode
		public int Compare(object x, object y)
		{
			//Benutzer oder Gruppe?
			string stTypeNameX = x.GetType().Name;
			string stTypeNameY = y.GetType().Name;
			// Class names are compared first: "GroupNode" sorts before "UserNode", so groups
			// always come before users.
			int nCompareResult = String.Compare(stTypeNameX, stTypeNameY, StringComparison.OrdinalIgnoreCase);
			
			//Falls verschiedene Typen, dann Ergebnis sofort liefern (UserNode > GroupNode)
			if(nCompareResult != 0)
				return nCompareResult;

			//Gleicher Typ, dann nach Namen sortieren
			string stNameX = (x is UserNode) ? ((UserNode)x).User.Name : ((x is GroupNode) ? ((GroupNode)x).Group.Name : String.Empty);
			// A node of any other type sorts with an empty name.
			string stNameY = (y is UserNode) ? ((UserNode)y).User.Name : ((y is GroupNode) ? ((GroupNode)y).Group.Name : String.Empty);

			// Case is ignored, so "admin" and "Admin" compare equal and their order is left to the
			// sort.
			return String.Compare(stNameX, stNameY, StringComparison.OrdinalIgnoreCase);
		}

		//Singleton erstellen
		internal static readonly IComparer SINGLETON = new UserGroupNodeComparer();
	}
}
