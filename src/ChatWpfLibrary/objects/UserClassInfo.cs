/*
 * Plain holder for a chat peer's identity: owner and peer ids, a database id, a username and a
 * group flag. Its one constructor sets all five fields.
 */
using System;

namespace ChatWpfLibrary.objects
{
    public class UserClassInfo
    {
        public bool IsAGroup = false;
        public int owner_id = -1;
        public int peer_id = -1;
        public int dbId = -1;
        public String username = "";

        public UserClassInfo(int owner_id, int peer_id, string username, int dbId, bool IsAGroup)
        {
            this.owner_id = owner_id;
            this.peer_id = peer_id;
            this.username = username;
            this.dbId = dbId;
            this.IsAGroup = IsAGroup;
        }
    }
}
