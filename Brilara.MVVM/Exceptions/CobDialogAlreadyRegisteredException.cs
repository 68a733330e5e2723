/*
 * Exception that carries only a message, named for an already registered dialog.
 */
namespace Brilara.MVVM.Exceptions;

public class CobDialogAlreadyRegisteredException(string message) : Exception(message);
