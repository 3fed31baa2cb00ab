using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using PELTELOR.ElreVia.Core.Components;

namespace PELTELOR.ElreVia.GVLObject
{
	/// <summary>
	/// Holds functions helping in the parameter CRC calculation.
	/// </summary>
	class CRCCalculation
	{
		#region HelpFunctions

		/// <summary>
		/// Write a Null-terminated string into a given <c>BinaryWriter</c>
		/// </summary>
		/// <param name="binwriter"> Binary writer</param>
		/// <param name="st">String to write</param>
		static public void Write(BinaryWriter binwriter, string st)
		{
			// Encoding.ASCII maps other characters to '?', so names differing only in those
			// characters give the same bytes. A single zero byte ends each string.
			Encoding enc = Encoding.ASCII;
			// a Null terminator
			char[] terminate = { '\0' };

			binwriter.Write(enc.GetBytes(st));
			binwriter.Write(enc.GetBytes(terminate));
		}
		
		/// <summary>
		/// True when signtoCheck is not on stackWaiting, that is, not already being expanded
		/// further up the recursion.
		/// </summary>
		private static bool CheckStack(ElreVia.Core.LanguageModel.ISignature signtoCheck, System.Collections.Stack stackWaiting)
		{
			PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager versionManager = PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager).FullName) as PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager;
			bool is354 = versionManager != null && versionManager.CompilerVersionToUse() >= new Version(3, 5, 4, 0);
			bool is3545 = versionManager != null && versionManager.CompilerVersionToUse() >= new Version(3, 4, 5, 70);
			bool is350 = versionManager != null && versionManager.CompilerVersionToUse() >= new Version(3, 5, 0, 0);
			bool use2437 = is3545 && (!is350 || is354);

			foreach(ElreVia.Core.LanguageModel.ISignature signWaiting in stackWaiting)
			{
				// In that window, signatures with Id -1 are matched by reference, because
				// comparing Ids would treat all of them as one signature.
				if (use2437 && signWaiting.Id == -1 && signtoCheck.Id == -1)
				{
					if ((object)signWaiting == (object)signtoCheck)
						return false;
				}
				else if (signWaiting.Id == signtoCheck.Id)
					return false;
			}
			return true;
		}

		public static long GetAnyLong(PELTELOR.ElreVia.Core.LanguageModel.ILiteralValue litval)
		{
			if (litval == null)
				return 0;
			else if (litval.KindOf == ElreVia.Core.LanguageModel.KindOfLiteral.AnyUnsigned)
				return (long)litval.UnsignedLong;
			else return litval.SignedLong;
		}

		/// <summary>
		/// Write the <c>ICompileType</c> structure into a BinaryWriter.
		/// </summary>
		/// <param name="binwriter">Binary writer</param>
		/// <param name="ctype"><c>ICompileType</c></param>
		/// <param name="comcon"><c>IPreCompileContext</c>, the actual precompile context</param>
		/// <returns>true for successfull</returns>
		public static bool Write(BinaryWriter binwriter, System.Collections.Stack stackWaiting, ElreVia.Core.LanguageModel.IType ctype, ElreVia.Core.LanguageModel.IPreCompileContext comcon, ElreVia.Core.LanguageModel.IPrecompileScope4 scope, ref bool PointerFound)
		{
			PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager versionManager = PELTELOR.ElreVia.Core.Components.ComponentManager.Singleton.InstanceFactory.GetSystemInstance(typeof(PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager).FullName) as PELTELOR.ElreVia.Core.LanguageModel.ICompilerVersionManager;
			bool is354 = versionManager != null && versionManager.CompilerVersionToUse() >= new Version(3, 5, 4, 0);
			bool is345 = versionManager != null && versionManager.CompilerVersionToUse() >= new Version(3, 4, 5, 61);
			bool is350 = versionManager != null && versionManager.CompilerVersionToUse() >= new Version(3, 5, 0, 0);
			// Same version window as in CheckStack, but starting at 3.4.5.61. Outside it, pointer,
			// reference, subrange and string types add only their class code.
			bool use20354 = is345 && (!is350 || is354);
			// Every type starts with its class code, written little-endian like all integers here.
			// Classes without a case below add nothing more.
			binwriter.Write((int)ctype.Class);
			switch (ctype.Class)
			{
				case ElreVia.Core.LanguageModel.TypeClass.Pointer:
					// Set for every pointer, whatever the compiler version.
					PointerFound = true;
					if (use20354)
					{
						if (!Write(binwriter, stackWaiting, (ctype as ElreVia.Core.LanguageModel.IPointerType).Base, comcon, scope, ref PointerFound))
							return false;
					}
					break;
				case ElreVia.Core.LanguageModel.TypeClass.Reference:
					if (use20354)
					{
						if (!Write(binwriter, stackWaiting, (ctype as ElreVia.Core.LanguageModel.IReferenceType).Base, comcon, scope, ref PointerFound))
							return false;
					}
					break;
				case ElreVia.Core.LanguageModel.TypeClass.Subrange:
					if (use20354)
					{
						if (!Write(binwriter, stackWaiting, (ctype as ElreVia.Core.LanguageModel.ISubrangeType2).BaseType as ElreVia.Core.LanguageModel.IType, comcon, scope, ref PointerFound))
							return false;
					}
					break;
				case ElreVia.Core.LanguageModel.TypeClass.String:
					if (use20354)
					{
						ElreVia.Core.LanguageModel.IStringType strtype = ctype as ElreVia.Core.LanguageModel.IStringType;
						// Without a length expression nothing more is written. A length that does
						// not resolve to a literal fails the whole write.
						if (strtype.LengthExpression != null)
						{
							ElreVia.Core.LanguageModel.ILiteralValue literalval = (strtype.LengthExpression as ElreVia.Core.LanguageModel.IExpression2).Literal(scope);
							if (literalval == null) return false;
							if (literalval.KindOf == ElreVia.Core.LanguageModel.KindOfLiteral.AnyUnsigned)
								binwriter.Write(literalval.UnsignedLong);
							else
								binwriter.Write(literalval.SignedLong);
						}
					}
					break;
				case ElreVia.Core.LanguageModel.TypeClass.WString:
					if (use20354)
					{
						ElreVia.Core.LanguageModel.IWStringType strtype = ctype as ElreVia.Core.LanguageModel.IWStringType;
						if (strtype.LengthExpression != null)
						{
							ElreVia.Core.LanguageModel.ILiteralValue literalval = (strtype.LengthExpression as ElreVia.Core.LanguageModel.IExpression2).Literal(scope);
							if (literalval == null) return false;
							if (literalval.KindOf == ElreVia.Core.LanguageModel.KindOfLiteral.AnyUnsigned)
								binwriter.Write(literalval.UnsignedLong);
							else
								binwriter.Write(literalval.SignedLong);
						}
					}
					break;
				case ElreVia.Core.LanguageModel.TypeClass.Array:
					ElreVia.Core.LanguageModel.IArrayType arrtype = ctype as ElreVia.Core.LanguageModel.IArrayType;
					foreach (ElreVia.Core.LanguageModel.IArrayDimension dim in arrtype.Dimensions)
					{
						// An unresolved lower border skips the whole dimension, and an unresolved
						// upper border skips only itself; neither fails the write.
						ElreVia.Core.LanguageModel.ILiteralValue literalval = (dim.LowerBorder as ElreVia.Core.LanguageModel.IExpression2).Literal(scope);
						if (literalval != null)
						{
							binwriter.Write(GetAnyLong(literalval));
							literalval = (dim.UpperBorder as ElreVia.Core.LanguageModel.IExpression2).Literal(scope);
							if (literalval != null)
							{
								binwriter.Write(GetAnyLong(literalval));
							}
						}
					}
					if (!Write(binwriter, stackWaiting, arrtype.Base as ElreVia.Core.LanguageModel.ICompiledType, comcon, scope, ref PointerFound))
						return false;
					break;
				case ElreVia.Core.LanguageModel.TypeClass.UserDefined:
					ElreVia.Core.LanguageModel.IUserdefType2 usertype = ctype as ElreVia.Core.LanguageModel.IUserdefType2;
					ElreVia.Core.LanguageModel.ISignature sign = scope.FindSignatureGlobal(usertype.NameExpression);
					if (sign == null) return false;
					// A signature already being expanded, such as a type that refers back to
					// itself, is written by name instead. This ends the recursion.
					if (CheckStack(sign, stackWaiting))//Not already referenced
					{
						uint tempcrc;
						// If this build fails, tempcrc is 0 and 0 is written.
						BuildCRC(sign, stackWaiting, comcon, out tempcrc, ref PointerFound);
						binwriter.Write(tempcrc);
					}
					else //already referenced
						binwriter.Write(sign.Name);
					break;
			}
			return true;
		}

		/// <summary>
		/// Build a CRC of a simple <c>IType</c>.
		/// </summary>
		/// <param name="type"><c>IType</c></param>
		/// <param name="precomcon">The actual <c>IPreCompileContext</c></param>
		/// <param name="uiCRC">The calculated CRC will be returned in this parameter.</param>
		/// <param name="PointerFound"></param>
		/// <returns>true for no error</returns>
		public static bool BuildCRC(ElreVia.Core.LanguageModel.IType type, ElreVia.Core.LanguageModel.IPreCompileContext precomcon, out uint uiCRC, ref bool PointerFound)
		{
			ElreVia.Core.LanguageModel.IPrecompileScope4 tempscope = precomcon.CreatePrecompileScope(Guid.Empty) as ElreVia.Core.LanguageModel.IPrecompileScope4;
			uiCRC = 0;
			MemoryStream stream = new MemoryStream();// writing stream
			BinaryWriter binwriter = new BinaryWriter(stream);
			if (!Write(binwriter, new System.Collections.Stack(), type, precomcon, tempscope, ref PointerFound))
				return false;
			binwriter.Flush();
			stream.Flush();
			// GetBuffer returns the whole internal buffer up to its capacity, so the zero bytes
			// after the written data are part of the checksum. ToArray would change every result.
			byte[] bytes = stream.GetBuffer();// handle for writing stream
			CRCSum crc = new CRCSum();
			uiCRC = crc.CRC32Finish(bytes, bytes.Length);// end -> returns checksum
			return true;

		}

		/// <summary>
		/// Build a CRC of a signature.
		/// </summary>
		/// <param name="sign"><c>ISignature</c></param>
		/// <param name="precomcon">The actual <c>IPreCompileContext</c></param>
		/// <param name="uiCRC">The calculated CRC will be returned in this parameter.</param>
		/// <returns>true for no error</returns>
		public static bool BuildCRC(ElreVia.Core.LanguageModel.ISignature sign, System.Collections.Stack stackWaiting, ElreVia.Core.LanguageModel.IPreCompileContext precomcon, out uint uiCRC, ref bool PointerFound)
		{
			ElreVia.Core.LanguageModel.IPrecompileScope4 tempscope = precomcon.CreatePrecompileScope(sign.ObjectGuid) as ElreVia.Core.LanguageModel.IPrecompileScope4;
			uiCRC = 0;
			MemoryStream stream = new MemoryStream();// writing stream
			BinaryWriter binwriter = new BinaryWriter(stream);
			//CRC calculation
			if (sign.HasAttribute(PELTELOR.ElreVia.Core.LanguageModel.CompileAttributes.ATTRIBUTE_EXTERNAL_NAME))
			{// #i0007840	replace only for FB / FUNCTION
				// The upper-case external name replaces the signature name, so the checksum
				// follows the external name.
				string strExtName = sign.GetAttributeValue(ElreVia.Core.LanguageModel.CompileAttributes.ATTRIBUTE_EXTERNAL_NAME).ToUpperInvariant();
				Write(binwriter, strExtName);
			}
			else
				// #i0010112	CRC of global variables list must be unique param by param, so add its signature name (for global variable options CRC)
				Write(binwriter, sign.Name);
			// #i0009837	add pou type for full ids, so that a pou may be deleted and created again with the same name in the same lib
			binwriter.Write((int)sign.POUType);

			// Pushed before the variables, so a variable type that refers back to this signature
			// is written by name rather than expanded again.
			stackWaiting.Push(sign);
			bool ok = true;
			foreach (PELTELOR.ElreVia.Core.LanguageModel.IVariable var in sign.All)
			{
				PELTELOR.ElreVia.Core.LanguageModel.IVariable3 var3 = var as PELTELOR.ElreVia.Core.LanguageModel.IVariable3;
				string state = var3.Name;
				// For a function or function block, only a variable with the signature's own name
				// takes the external name; other variables keep theirs.
				if (sign.POUType == ElreVia.Core.LanguageModel.Operator.FUNCITONBLOCK || sign.POUType == ElreVia.Core.LanguageModel.Operator.FUNCTION)
				{// #i0007840	replace only for FB / FUNCTION
					if (sign.HasAttribute(ElreVia.Core.LanguageModel.CompileAttributes.ATTRIBUTE_EXTERNAL_NAME))
					{// #i0011084	only name of the signature not for the variables
						if(sign.Name == state)
							state = sign.GetAttributeValue(ElreVia.Core.LanguageModel.CompileAttributes.ATTRIBUTE_EXTERNAL_NAME).ToUpperInvariant();
					}
				}
				Write(binwriter, state);
				if (var3.Type == null)
				{
					// A failure is recorded instead of returning, so the loop finishes and the Pop
					// below always runs.
					ok = false;
				}
				else
				{
					if (!Write(binwriter, stackWaiting, var3.Type, precomcon, tempscope, ref PointerFound))
						ok = false;
				}
			}
			// The caller's stackWaiting comes back as it was passed, even when the build fails.
			stackWaiting.Pop();
			if (!ok) return false;
			binwriter.Flush();
			stream.Flush();
			byte[] bytes = stream.GetBuffer();// handle for writing stream
			CRCSum crc = new CRCSum();
			uiCRC = crc.CRC32Finish(bytes, bytes.Length);// end -> returns checksum
			return true;
		}

		#endregion // HelpFunctions
	}
}
