/*
 * Links a user id to a group id, both stored as longs.
 */
namespace MiveMex.Model.ControlId
{
    public class UserGroup
    {
        public long user_id { get; set; }
        public long group_id { get; set; }

        public UserGroup() { }
    }
}
