/*
 * Delegate type for callbacks that take one ActionClass value and return nothing.
 */
namespace Brilara.Encryptor.Cryptography;
public delegate void FileCallback(ActionClass val);
