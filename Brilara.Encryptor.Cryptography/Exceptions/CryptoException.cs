/*
 * Exception that carries the integer error code passed to its constructor.
 */
using System;
namespace Brilara.Encryptor.Cryptography.Exceptions;

public class CryptoException(int errorCode) : Exception
{
    public int ErrorCode { get; private set; } = errorCode;
}
