using ChatWpfLibrary.ViewModels;
using SQLite;

namespace ChatWpfLibrary.Domain.Models
{
    /// <summary>
    /// Maps the t_msg table. init properties are set only in the creating initializer or by a
    /// deserialiser. sn, dst_id, msg, msg_flag, file_name and peer_id can also be changed
    /// afterwards. kind takes MessageModel's constants: 0 text, 2 position, 3 contact, 10 call,
    /// 101–104 files, and 20–26 for the group events getTextGroup renders.
    /// </summary>
    [Table("t_msg")]
    public class MessageEntity
    {
        /// <summary>
        /// istid = "Mo9db" , qui kind = 10, 9
        /// </summary>
        [Column("kind")] public int kind { get; init; }
        /// <summary>
        /// sequence number, serve per far vedere in che ordine sono i messaggi
        /// per visualizzarli in ordine crescente
        /// </summary>
        [Column("sn")] public int sn { get; set; } = -1;
        /// <summary>
        /// mittente
        /// </summary>
        [Column("src_id")] public int src_id { get; init; } = -1;
        /// <summary>
        /// destinatario
        /// </summary>
        [Column("dst_id")] public int dst_id { get; set; } = -1;
        /// <summary>
        /// messageid entity che mi crea la chiave per il database 
        /// </summary>
        [Column("tag")] public string tag { get; init; } = "";
        /// <summary>
        /// messaggio che viene passato da php
        /// </summary>
        [Column("msg")] public string msg { get; set; } = "";
        /// <summary>
        /// timestamp messaggio per farlo ordianre 
        /// </summary>
        [Column("time_send")] public string time_send { get; init; } = "";
        /// <summary>
        /// timestamp di quando è stato recapitato 
        /// </summary>
        [Column("time_deliv")] public string time_deliv { get; init; } = "";
        /// <summary>
        /// timestamp di quando è stato letto 
        /// </summary>
        [Column("time_read")] public string time_read { get; init; } = "";
        /// <summary>
        /// variabile bool se il messaggio è stato letto 
        /// </summary>
        [Column("msg_flag")] public int msg_flag { get; set; } = -1;
        /// <summary>
        /// id che il server ci dà 
        /// </summary>
        [Column("server_id")] public int server_id { get; init; } = -1;
        /// <summary>
        /// latitude
        /// </summary>
        [Column("geopos_lat")] public string geopos_lat { get; init; } = "";
        /// <summary>
        /// longitude
        /// </summary>
        [Column("geopos_long")] public string geopos_long { get; init; } = "";
        /// <summary>
        /// elevazione
        /// </summary>
        [Column("geopos_elev")] public string geopos_elev { get; init; } = "";
        /// <summary>
        /// link su google maps delle coordinate 
        /// </summary>
        [Column("geopos_poslink")] public string geopos_poslink { get; init; } = "";
        /// <summary>
        /// thumb come supporto alla mappa immagine statica
        /// </summary>
        [Column("geopos_thumb")] public string geopos_thumb { get; init; } = "";
        /// <summary>
        /// rappresenta la vcard 
        /// </summary>
        [Column("vcard_body")] public string vcard_body { get; init; } = "";
        /// <summary>
        /// file name su gruppo c'è un solo file 
        /// </summary>
        [Column("file_name")] public string file_name { get; set; } = "";
        /// <summary>
        /// identificativo del file 
        /// </summary>
        [Column("file_uid")] public string file_uid { get; init; } = "";
        /// <summary>
        /// dimensione del file 
        /// </summary>
        [Column("file_size")] public string file_size { get; init; } = "";
        /// <summary>
        /// file thumbnail 
        /// </summary>
        [Column("file_thumb")] public string file_thumb { get; init; } = "";
        /// <summary>
        /// data di upload
        /// </summary>
        [Column("file_upDate")] public string file_upDate { get; init; } = "";
        /// <summary>
        /// data di download 
        /// </summary>
        [Column("file_downDate")] public string file_downDate { get; init; } = "";
        /// <summary>
        /// opzione locale
        /// </summary>
        [Column("msg_opt")] public int? msg_opt { get; init; } = -1;
        /// <summary>
        /// nome del mittente del messaggio
        /// </summary>
        [Column("srcname")] public string srcname { get; init; } = "";
        /// <summary>
        /// permette di vedere i messaggi anche da pc diversi
        /// </summary>
        [Column("owner_id")] public int owner_id { get; init; } = -1;
        /// <summary>
        /// pc che siamo noi 
        /// </summary>
        [Column("peer_id")] public int? peer_id { get; set; } = -1;
        /// <summary>
        /// destinatario del messaggio
        /// </summary>
        [Column("dstname")] public string dstname { get; init; } = "";
        /// <summary>
        /// a che messaggio appartiene (se è nullo vuol dire che è un messaggio di testo tradizionale)
        /// </summary>
        [Column("parent_id")] public int? parent_id { get; init; } = -1;
        /// <summary>
        /// INUTILIZZABILE perchè quando hai un messggio multiplo hai il messaggio parent e il figlo 
        /// 2 segnali che mi indicano l'inserimento di un elemento 
        /// </summary>
        [Column("msg2")] public string msg2 { get; init; } = "";
    }
}
