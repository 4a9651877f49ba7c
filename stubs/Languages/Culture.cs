// Stand-in for the maker's Languages library: the cultures the library calls (English, the ini's default, and Arabic).
// The value is the number written as [general] language in AgentCOND.ini (ChatManager casts it).
namespace Languages
{
    public enum Culture
    {
        ENGLISH = 0,
        ARABIC = 5
    }
}
