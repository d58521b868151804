using System;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// Unik nycckel som ska vara unik för varje mobilenhet i systemet. Används som referens mellan enheten och servern
    /// </summary>
    public class Key : IComparable
    {
        private readonly int _OFF_Id;
        /// <summary>
        /// Office Id, anger från vilket kontor kopian är gjord
        /// </summary>
        public int OFF_Id { get { return _OFF_Id; } }

        private readonly int _XXX_Id;
        /// <summary>
        /// Id i aktuell tabell som kopian kommer från
        /// </summary>
        public int XXX_Id { get { return _XXX_Id; } }

        private readonly int _IdentityId;
        /// <summary>
        /// Ett löpande nr som räknas upp för varje kopia. Måste vara unikt på varje enskild enhet för att det ska räknas upp korrekt.
        /// Används när vi vill skapa unika identiteter på  devicen. Ett exempel kan vara en epoststämpel på enheten som i kombination 
        /// med ovanstående identiteter gör att vi kan sortera alla förändringar från en enhet och därigenom kan vi slå fast att alla 
        /// äldre förändringar i en enhet är överliggande förändringar.
        /// </summary>
        public int IdentityId { get { return _IdentityId; } }
        
        /// <summary>
        /// Parameters take the same names as the properties, so this. is needed to reach the
        /// fields.
        /// </summary>
        public Key(int OFF_Id, int XXX_Id, int IdentityId)
        {
            this._OFF_Id = OFF_Id;
            this._XXX_Id = XXX_Id;
            this._IdentityId = IdentityId;
        }

        public Key(SyncBase itm)
        {
            this._OFF_Id = itm.OFF_Id;
            this._XXX_Id = itm.XXX_Id;
            this._IdentityId = itm.IdentityId;
        }

        #region IComparable Members

        /// <summary>
        /// When either side has an XXX_Id of 0 or -1, IdentityId decides; otherwise only XXX_Id is
        /// compared and OFF_Id is never used. Throws if obj is not a Key.
        /// </summary>
        public int CompareTo(object obj)
        {
            Key k = (Key)obj;
            if (k._XXX_Id == 0 || k._XXX_Id == -1 || this._XXX_Id == 0 || this._XXX_Id == -1)
            {
                return this._IdentityId.CompareTo(k._IdentityId);
            }
            else
            {
                return this._XXX_Id.CompareTo(k._XXX_Id);
            }
        }
        #endregion

        /// <summary>
        /// Hashes the same field that CompareTo would use, so keys that are equal by Equals get
        /// matching hashes when both sides are in the same state.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            // For example XXX_Id 0 with IdentityId 5 gives 17*23+5 = 396, and XXX_Id 7 gives
            // 17*29+7 = 500.
            if (_XXX_Id == 0 || _XXX_Id == -1)
            {
                hash = hash * 23 + _IdentityId.GetHashCode();
            }
            else
            {
                hash = hash * 29 + _XXX_Id.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Equality is defined by CompareTo, so it has the same XXX_Id-or-IdentityId rule.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }
            return this.CompareTo(obj) == 0;
        }

        public override string ToString()
        {
            return "XXX_Id: " + this.XXX_Id.ToString() + ", IdId: " + this.IdentityId.ToString();
        }
    }
}
