// Stand-in for the maker's Languages library: the cultures a client can be set to.
// The value is the number written as [general] language in AgentCOND.ini (ChatManager casts it).
namespace Languages
{
    public enum Culture
    {
        ENGLISH = 0,
        ITALIAN = 1,
        FRENCH = 2,
        GERMAN = 3,
        SPANISH = 4,
        ARABIC = 5
    }
}
