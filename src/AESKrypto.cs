/*
 * Encrypts and decrypts strings and byte arrays with Rijndael, using one static key and IV that
 * every instance shares. The constructor builds one encryptor and one decryptor, and each instance
 * reuses them on every call. The string overloads add UTF-8 and Base64 around the byte overloads.
 * The byte overloads both run through Transform.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

public class AESKrypto
{

	private static byte[] key  = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_AES_KEY_XXX");
	private static byte[] vector  = Encoding.UTF8.GetBytes("REPLACE_16B_IV__");
	
	private ICryptoTransform encryptor, decryptor;
	private UTF8Encoding encoder;
	
	public AESKrypto()
	{
		RijndaelManaged rm = new RijndaelManaged();
		encryptor = rm.CreateEncryptor(key, vector);
		decryptor = rm.CreateDecryptor(key, vector);
		encoder = new UTF8Encoding();
	}
	
	public string Encrypt(string unencrypted)
	{
		return Convert.ToBase64String(Encrypt(encoder.GetBytes(unencrypted)));
	}
	
	public string Decrypt(string encrypted)
	{
		return encoder.GetString(Decrypt(Convert.FromBase64String(encrypted)));
	}
	
	public byte[] Encrypt(byte[] buffer)
	{
		return Transform(buffer, encryptor);
	}
	
	public byte[] Decrypt(byte[] buffer)
	{
		return Transform(buffer, decryptor);
	}
	
	/// <summary>
	/// Pushes the whole buffer through a CryptoStream into memory. The stream must be disposed
	/// before ToArray is read, because disposing it writes the final padded block. Reading the
	/// array inside the using block would return truncated output.
	/// </summary>
	protected byte[] Transform(byte[] buffer, ICryptoTransform transform)
	{
		MemoryStream stream = new MemoryStream();
		using (CryptoStream cs = new CryptoStream(stream, transform, CryptoStreamMode.Write))
		{
			cs.Write(buffer, 0, buffer.Length);
		}
		return stream.ToArray();
	}

}
