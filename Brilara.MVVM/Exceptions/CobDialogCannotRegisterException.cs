/*
 * Exception that carries only a message, named for a dialog registration that cannot happen.
 */
namespace Brilara.MVVM.Exceptions;

public class CobDialogCannotRegisterException(string message) : Exception(message);
