/*
 * Describes one change to a part, or to a staff within a part, as a value type holding a part
 * index, a staff index (-1 for part-level changes), a change type and a payload object. The nested
 * payload classes carry the data for adds, deletes, renames, instrument changes and reorders. Each
 * payload class defines value equality and a hash, so whole changes can be compared or used as
 * dictionary or set keys. ToString renders a change, payload included, on a single line.
 */
using System.Text;

public struct PartOrStaffChange : System.IEquatable<PartOrStaffChange>
{
	public int PartIndex;
	public int StaffIndexInPart;
	public PartOrStaffChangeType ChangeType;
	/// <summary>
	/// Must be non-null, because Equals, GetHashCode and ToString call it directly.
	/// </summary>
	public BaseChangeInfo ChangeInfo;
	/// <summary>
	/// An empty base lets differently shaped payloads share one field; each subclass defines its
	/// own equality.
	/// </summary>
	public abstract class BaseChangeInfo
	{
	}

	public class AddInfo<T> : BaseChangeInfo, System.IEquatable<AddInfo<T>>
	{
		public T New;

		/// <summary>
		/// Compares through New's own Equals, so New must be non-null when T is a reference type.
		/// </summary>
		public bool Equals(AddInfo<T> other)
		{
			return this.New.Equals(other.New);
		}
		public override bool Equals(object _other)
		{
			// The type test also rejects null and payloads of another subclass or another T.
			if (!(_other is AddInfo<T>))
			{
				return false;
			}
			var other = (AddInfo<T>) _other;
			return Equals(other);
		}
		public override int GetHashCode()
		{
			// EqualityComparer lets a null New hash without throwing.
			return -1933830567 + System.Collections.Generic.EqualityComparer<T>.Default.GetHashCode(this.New);
		}
		public override string ToString()
		{
			return this.New.ToString();
		}
	}

	public class DeleteInfo<T> : BaseChangeInfo, System.IEquatable<DeleteInfo<T>>
	{
		public T Old;

		public bool Equals(DeleteInfo<T> other)
		{
			return this.Old.Equals(other.Old);
		}
		public override bool Equals(object _other)
		{
			if (!(_other is DeleteInfo<T>))
			{
				return false;
			}
			var other = (DeleteInfo<T>) _other;
			return Equals(other);
		}
		public override int GetHashCode()
		{
			return 209843942 + System.Collections.Generic.EqualityComparer<T>.Default.GetHashCode(this.Old);
		}
		public override string ToString()
		{
			return this.Old.ToString();
		}
	}

	public class RenameInfo : BaseChangeInfo, System.IEquatable<RenameInfo>
	{
		public string OldCompleteName;
		public string NewCompleteName;

		public string OldAbbreviatedName;
		public string NewAbbreviatedName;

		public bool Equals(RenameInfo other)
		{
			// Complete names must be non-null on this instance. Abbreviated names may be null on
			// either side: two nulls count as equal, and null against a string counts as unequal.
			if (!this.OldCompleteName.Equals(other.OldCompleteName) || !this.NewCompleteName.Equals(other.NewCompleteName))
				return false;
			if (this.OldAbbreviatedName != null && other.OldAbbreviatedName != null && !this.OldAbbreviatedName.Equals(other.OldAbbreviatedName))
				return false;
			if ((this.OldAbbreviatedName == null && other.OldAbbreviatedName != null) || (this.OldAbbreviatedName != null && other.OldAbbreviatedName == null))
				return false;
			if (this.NewAbbreviatedName != null && other.NewAbbreviatedName != null && !this.NewAbbreviatedName.Equals(other.NewAbbreviatedName))
				return false;
			if ((this.NewAbbreviatedName == null && other.NewAbbreviatedName != null) || (this.NewAbbreviatedName != null && other.NewAbbreviatedName == null))
				return false;
			return true;
		}
		public override bool Equals(object _other)
		{
			if (!(_other is RenameInfo))
			{
				return false;
			}
			var other = (RenameInfo) _other;
			return Equals(other);
		}
		public override int GetHashCode()
		{
			// Hashes only the complete names. Objects that are equal by Equals always share these,
			// so the hash stays consistent even though abbreviations are left out. The unchecked
			// keyword is needed because the constant product overflows int at compile time.
			return (unchecked(-1717832633 * -1521134295) + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.OldCompleteName)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.NewCompleteName);
		}
		public override string ToString()
		{
			return this.OldCompleteName + " -> " + this.NewCompleteName + "\n"
			     + this.OldAbbreviatedName + " -> " + this.NewAbbreviatedName;
		}
	}

	public class ChangeInstrumentInfo : BaseChangeInfo, System.IEquatable<ChangeInstrumentInfo>
	{
		public string OldCompleteName;
		public string NewCompleteName;

		public string OldAbbreviatedName;
		public string NewAbbreviatedName;

		public PartInstrumentType OldInstrument;
		public PartInstrumentType NewInstrument;

		public bool Equals(ChangeInstrumentInfo other)
		{
			// Follows the same name rules as RenameInfo, and both instrument values must match as
			// well.
			if (!this.OldCompleteName.Equals(other.OldCompleteName) || !this.NewCompleteName.Equals(other.NewCompleteName))
				return false;

			if (this.OldAbbreviatedName != null && other.OldAbbreviatedName != null && !this.OldAbbreviatedName.Equals(other.OldAbbreviatedName))
				return false;
			if ((this.OldAbbreviatedName == null && other.OldAbbreviatedName != null) || (this.OldAbbreviatedName != null && other.OldAbbreviatedName == null))
				return false;
			if (this.NewAbbreviatedName != null && other.NewAbbreviatedName != null && !this.NewAbbreviatedName.Equals(other.NewAbbreviatedName))
				return false;
			if ((this.NewAbbreviatedName == null && other.NewAbbreviatedName != null) || (this.NewAbbreviatedName != null && other.NewAbbreviatedName == null))
				return false;

			if (!this.OldInstrument.Equals(other.OldInstrument) || !this.NewInstrument.Equals(other.NewInstrument))
				return false;

			return true;
		}
		public override bool Equals(object _other)
		{
			if (!(_other is ChangeInstrumentInfo))
			{
				return false;
			}
			var other = (ChangeInstrumentInfo) _other;
			return Equals(other);
		}
		public override int GetHashCode()
		{
			// Abbreviated names are left out of the hash, as in RenameInfo, while both instruments
			// are folded in.
			int result = unchecked(-1717832633 * -1521134295) + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.OldCompleteName);
			result = result * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(this.NewCompleteName);
			result = result * -1521134295 + this.OldInstrument.GetHashCode();
			result = result * -1521134295 + this.NewInstrument.GetHashCode();
			return result;
		}
		public override string ToString()
		{
			return this.OldCompleteName + " -> " + this.NewCompleteName + "\n"
			     + this.OldAbbreviatedName + " -> " + this.NewAbbreviatedName + "\n"
			     + this.OldInstrument + " -> " + this.NewInstrument;
		}
	}

	/// <summary>
	/// T appears in no field. It only makes ReorderInfo&lt;A&gt; and ReorderInfo&lt;B&gt; with the
	/// same NewIndex unequal through the type test.
	/// </summary>
	public class ReorderInfo<T> : BaseChangeInfo, System.IEquatable<ReorderInfo<T>>
	{
		public int NewIndex;

		public bool Equals(ReorderInfo<T> other)
		{
			return this.NewIndex.Equals(other.NewIndex);
		}
		public override bool Equals(object _other)
		{
			if (!(_other is ReorderInfo<T>))
			{
				return false;
			}
			var other = (ReorderInfo<T>) _other;
			return Equals(other);
		}
		public override int GetHashCode()
		{
			return 1901771039 + this.NewIndex.GetHashCode();
		}
		public override string ToString()
		{
			return this.NewIndex.ToString();
		}
	}

	public bool Equals(PartOrStaffChange other)
	{
		// Two changes are equal only when part, staff, type and payload all match; payload
		// equality comes from the subclass's Equals.
		return this.PartIndex.Equals(other.PartIndex) && this.StaffIndexInPart.Equals(other.StaffIndexInPart) && this.ChangeType.Equals(other.ChangeType) && this.ChangeInfo.Equals(other.ChangeInfo);
	}
	public override bool Equals(object _other)
	{
		if (!(_other is PartOrStaffChange))
		{
			return false;
		}
		var other = (PartOrStaffChange) _other;
		return Equals(other);
	}
	public override int GetHashCode()
	{
		return (((92821 + this.PartIndex.GetHashCode()) * 92821 + this.StaffIndexInPart.GetHashCode()) * 92821 + this.ChangeType.GetHashCode()) * 92821 + this.ChangeInfo.GetHashCode();
	}
	public PartOrStaffChange(int partIndex, PartOrStaffChangeType changeType, BaseChangeInfo changeInfo)
	{
		this.PartIndex = partIndex;
		// -1 marks a part-level change, and ToString omits it.
		this.StaffIndexInPart = -1;
		this.ChangeType = changeType;
		this.ChangeInfo = changeInfo;
	}
	public PartOrStaffChange(int partIndex, int staffIndex, PartOrStaffChangeType changeType, BaseChangeInfo changeInfo)
	{
		this.PartIndex = partIndex;
		this.StaffIndexInPart = staffIndex;
		this.ChangeType = changeType;
		this.ChangeInfo = changeInfo;
	}
	public override string ToString()
	{
		StringBuilder result = new StringBuilder();
		result.Append("[");
		result.Append(string.Format("{0}, ", PartIndex));
		// For a part-level rename of part 2 from A to B with null abbreviations, the output is
		// "[2, <type>, A -> B  -> ]".
		if (this.StaffIndexInPart != -1)
		{
			result.Append(string.Format("{0}, ", StaffIndexInPart));
		}
		result.Append(string.Format("{0}", ChangeType));

		// Line breaks in the payload text become spaces so the whole result stays on one line.
		result.Append(", " + this.ChangeInfo.ToString().Replace("\r\n", " ").Replace("\n", " "));

		result.Append("]");
		return result.ToString();
	}
}
