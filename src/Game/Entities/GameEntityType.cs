/*
 * Interns entity type names. Each constructed instance registers itself in a static dictionary
 * under its string, and constructing a second instance with the same string throws. The explicit
 * cast from string returns the registered instance, or throws InvalidCastException if no instance
 * exists.
 */
using System;
using System.Collections.Generic;

namespace GalsaNia.Core.Game.Entities
{
	/// <summary>
	/// An abstraction to a string, wrapped as a class.
	/// </summary>
	public class GameEntityType
	{
		private static Dictionary<string, GameEntityType> _types = new Dictionary<string, GameEntityType>();

		public string TypeString { get; private set; }

		protected GameEntityType(string type)
		{
			TypeString = type;
			if(_types.ContainsKey(type))
				throw new InvalidOperationException("GameEntityType " + type + " already exists!");
			_types.Add(type, this);
		}

		public override string ToString()
		{
			return TypeString;
		}

		public override bool Equals(object obj)
		{
			if(obj is GameEntityType)
			{
				var type = (GameEntityType)obj;
				// Equality and hashing go by the string rather than by reference.
				return type.TypeString != null && type.TypeString.Equals(TypeString);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return TypeString.GetHashCode();
		}

		public static explicit operator GameEntityType(string s)
		{
			if(!_types.ContainsKey(s))
				throw new InvalidCastException("Cannot cast " + s + " to GameEntityType!");
			return _types[s];
		}

		public static implicit operator string(GameEntityType g)
		{
			return g.TypeString;
		}
	}
}
