/*
 * Holds a name, a description and icon bytes, with a change notice from each setter. Copy makes a
 * new instance with its own icon array. CopyFrom and Load write the fields directly, so they raise
 * no notices.
 */
using System;
using System.Linq;
using AltaRo.Common;

namespace AltaRo.Framework.Model
{
	public class GeneralInfo : ExtendedViewModelBase , ICopyable<GeneralInfo>, IEquatable<GeneralInfo>
	{
		
		/// <summary>
		/// These fields are written directly by the constructor, CopyFrom and Load, bypassing the
		/// notifying setters.
		/// </summary>
		private string _name;
		private string _description;
		private byte[] _icon;

		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
				this.RaisePropertiesChanged("Name");
			}
		}

		public string Description
		{
			get
			{
				return this._description;
			}
			set
			{
				this._description = value;
				this.RaisePropertiesChanged("Description");
			}
		}

		public byte[] Icon
		{
			get
			{
				return this._icon;
			}
			set
			{
				this._icon = value;
				this.RaisePropertiesChanged("Icon");
			}
		}

		public bool Equals(GeneralInfo other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			// Icon is compared by its bytes, so a copy made by Copy compares equal; two null icons are equal.
			return Name == other.Name && Description == other.Description
				&& (Icon == other.Icon || (Icon != null && other.Icon != null && Icon.SequenceEqual(other.Icon)));
		}

		public GeneralInfo()
		{
		}

		public GeneralInfo(string name, string desc, byte[] icon)
		{
			_name = name;
			_description = desc;
			_icon = icon;
		}

		public GeneralInfo Copy()
		{
			// Array.Clone duplicates the bytes, so the copy and the original never share an icon
			// array.
			return new GeneralInfo(this.Name, this.Description, Icon == null ? null : (byte[])Icon.Clone());
		}

		public void CopyFrom(GeneralInfo obj)
		{
			this._name = obj.Name;
			this._description = obj.Description;
			// The icon array is shared with obj rather than duplicated, and no change notices are
			// raised.
			this._icon = obj.Icon;
		}

		/// <summary>
		/// Sets all three fields at once without change notices.
		/// </summary>
		internal void Load(string tName, string description, byte[] icon)
		{
			this._name = tName;
			this._description = description;
			this._icon = icon;
		}
	}
}
