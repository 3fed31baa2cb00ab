using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VarDeclObject;

namespace ApplicationComposerAlarmGenerator
{
	/// <summary>
	/// Simple implementation for IVarDeclaration2
	/// </summary>
	public class VarDecl : IVarDeclaration2
	{
		string m_stName;
		string m_stType;
		VarDeclarationScope m_Scope;
		/// <summary>
		/// Create it
		/// </summary>
		public VarDecl(string stName, string stType, VarDeclarationScope scope)
		{
			m_stName = stName;
			m_stType = stType;
			m_Scope = scope;
		}
		/// <summary>
		/// Not implemented, returns a new empty list
		/// </summary>
		public string[] Pragmas
		{
			// A fresh empty array is returned on every call.
			get { return new List<string>().ToArray(); }
		}
		/// <summary>
		/// Return scope
		/// </summary>
		public VarDeclarationScope Scope
		{
			get { return m_Scope; }
		}
		/// <summary>
		/// Return name
		/// </summary>
		public string Name
		{
			get { return m_stName; }
		}
		/// <summary>
		/// Return type string
		/// </summary>
		public string Type
		{
			get { return m_stType; }
		}
		/// <summary>
		/// Returns always null
		/// </summary>
		public string InitValue
		{
			// Only name, type and scope carry data. InitValue, Address and Comment always report
			// null.
			get { return null; }
		}
		/// <summary>
		/// Returns always null
		/// </summary>
		public string Address
		{
			get { return null; }
		}
		/// <summary>
		/// Returns always null
		/// </summary>
		public string Comment
		{
			get { return null; }
		}
		/// <summary>
		/// Returns always 0
		/// </summary>
		public VarDeclarationFlags Flags
		{
			// 0 means no flag is set.
			get { return 0; }
		}
	}
}
