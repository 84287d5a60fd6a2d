/*
 * Card record with a nullable id, an unsigned 64-bit value and the owning user id.
 */
using System;

namespace MiveMex.Model.ControlId
{
    public class Card
    {
        public Nullable<long> id { get; set; }
        public UInt64 value { get; set; }
        public long user_id { get; set; }

        public Card() { }
    }
}
