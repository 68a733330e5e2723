using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using System.Net.Http;
using System.Reflection.PortableExecutable;
using Window = Avalonia.Controls.Window;

namespace Brilara.Encryptor.Views;

public partial class MainWindow : Window
{
		
}
