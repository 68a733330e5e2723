/*
 * Exception that carries only a message, named for a dialog that is not registered.
 */
namespace Brilara.MVVM.Exceptions;

public class CobDialogNotRegisteredException(string message) : Exception(message);
