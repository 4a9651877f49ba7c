/*
 * Declares storing a string under a root and getting one by root.
 */
namespace ChatWpfLibrary.Domain.Interfaces
{
    public interface IPersistentDataXml
    {
        void SaveString(string value, string root);

        string GetString(string root);
    }
}
