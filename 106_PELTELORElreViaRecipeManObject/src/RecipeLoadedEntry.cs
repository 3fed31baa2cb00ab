/*
 * Holds one entry read from a recipe file: its value, its type and the variable name, name and
 * comment it was stored under. Name and Comment record whether a reader ever set them, even to
 * null, so the loader compares them with the definition only when the file provided them. Value
 * starts empty and can never be null.
 */
using System;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core;

namespace PELTELOR.ElreVia.RecipeManObject
{
	public class RecipeLoadedEntry
	{
		

		public TypeClass TypeClass
		{
			get{return _tc;}
			set{_tc = value;}
		}
		
		
		public String Value
		{
			get
			{
				return _stValue;
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("Value");
				_stValue = value;
			}
		}
		
		public String VariableName
		{
			get
			{
				return _stVariable;
			}
			set
			{
				_stVariable = value;
			}
		}

		public bool CommentAssigned { get { return _bCommentAssigned; } }

		public String Comment
		{
			get
			{
				return _stComment;
			} 
			set
			{
				_stComment = value;
				_bCommentAssigned = true;
			}
		}

		public bool NameAssigned { get { return _bNameAssigned; } }
		public String Name
		{
			get
			{
				return _stName;
			}
			set
			{
				_stName = value;
				_bNameAssigned = true;
			}
		}
		
		String _stValue = string.Empty;
		String _stVariable;
		String _stComment;
		String _stName;
		TypeClass _tc;
		bool _bNameAssigned = false;
		bool _bCommentAssigned = false;
	}
}
