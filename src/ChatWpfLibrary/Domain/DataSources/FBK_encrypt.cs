/*
 * Declares stdcall P/Invoke entry points in fbk_encrypt.dll, with string parameters marshalled to
 * native C strings.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ChatWpfLibrary.Domain.DataSources;

internal class FBK_encrypt
{
	[DllImport("fbk_encrypt.dll", EntryPoint = "fbk_encrypt_init_cstr", ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
	public static extern void fbk_encrypt_init_cstr(string path);

	[DllImport("fbk_encrypt.dll", EntryPoint = "fbk_encrypt_deinit_cstr", ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
	public static extern void fbk_encrypt_deinit_cstr();

	[DllImport("fbk_encrypt.dll", EntryPoint = "fbk_encrypt_open_for_cstr", ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
	public static extern int fbk_encrypt_open_for_cstr(string server, string user, int pIsToken, string password, int oIsToken, string oldPwd, string certPwd);

	/// <summary>
	/// The native side writes into the StringBuilder as an LPStr buffer and reports a length
	/// through len. The caller must size the builder's capacity before the call.
	/// </summary>
	[DllImport("fbk_encrypt.dll", EntryPoint = "fbk_encrypt_get_db_password_cstr", ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
	public static extern int fbk_encrypt_get_db_password_cstr(string userpwd, [MarshalAs(UnmanagedType.LPStr)] StringBuilder password, out int len);
}
