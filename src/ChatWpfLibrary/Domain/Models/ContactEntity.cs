using SQLite;

namespace ChatWpfLibrary.Domain.Models
{
    /// <summary>
    /// Maps the t_contacts table; each Column name must match a column of the host's database.
    /// </summary>
    [Table("t_contacts")]
    public class ContactEntity
    {
        /// <summary>
        /// id carries no PrimaryKey attribute, so the host sets it itself, as Program does with 1.
        /// </summary>
        [Column("id")] public int id { get; set; }
        [Column("owner_id")] public int owner_id { get; set; }
        [Column("dbid")] public int dbid { get; set; }
        /// <summary>
        /// Strings start as "" so that a new object never hands null to ContactModel's name and
        /// surname Length checks.
        /// </summary>
        [Column("username")] public string username { get; set; } = "";
        [Column("name")] public string name { get; set; } = "";
        [Column("surname")] public string surname { get; set; } = "";
        [Column("email")] public string email { get; set; } = "";
        [Column("sigla_h323")] public string sigla_h323 { get; set; } = "";
        [Column("company")] public string company { get; set; } = "";
        [Column("company_role")] public string company_role { get; set; } = "";
        [Column("department")] public string department { get; set; } = "";
        [Column("department_id")] public int department_id { get; set; }
        [Column("phone_office")] public string phone_office { get; set; } = "";
        [Column("phone_personal")] public string phone_personal { get; set; } = "";
        [Column("image_uid")] public string image_uid { get; set; } = "";
        /// <summary>
        /// 0 user, 1 group
        /// </summary>
        [Column("user_group")] public int user_group { get; set; }
        [Column("archived")] public int archived { get; set; }
        [Column("blocked")] public int blocked { get; set; }
        [Column("eliminated")] public int eliminated { get; set; }
        [Column("perfpf")] public int perfpf { get; set; }
        [Column("draft")] public string draft { get; set; } = "";
        [Column("time_until_muted")] public string time_until_muted { get; set; } = "";
    }
}
