/*
 * Exception that carries only a message, named for a dialog that failed.
 */
namespace Brilara.MVVM.Exceptions;

public class CobDialogFailedException(string message) : Exception(message);
