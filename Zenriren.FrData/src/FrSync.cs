/*
 * Names a sync entry and lets it be hashed, compared and sorted by that name.
 */
using System;


namespace Zenriren.FrData
{
  // ---- Sync Header, use gor indexed sync-Status -> including Compare
  public class FrSync : IComparable<FrSync>, IEquatable<FrSync>
  {
    #region Members / Properies 

    public string Name { get; set; }

    #endregion

    //======================================================================
    #region Konstruktors / Cleanup

    public FrSync()
    {
    }

    #endregion

    #region Compare / Equatable


    public bool Equals(FrSync other)
    {
      // Null, or any difference in Name including case, makes the entries unequal.
      if (other == null) return false;
      else if (Name != other.Name) return false;
      return Name.Equals(other.Name, StringComparison.InvariantCultureIgnoreCase);
    }

    public override int GetHashCode()
    {
      // Hashes the lower-cased name, so equal names hash alike.
      return Name.ToLower().GetHashCode();
    }


    public int CompareTo(object other)
    {
      throw new Exception("Not Implemented");
    }

    public int CompareTo(FrSync other)
    {
      // A null other sorts after this entry.
      if (other == null) return -1;
      return Name.CompareTo(other.Name);
    }
    #endregion

  }
}
