using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Brilara.Common.Core.Helpers;
using Brilara.Encryptor.Common.Commands;
using Brilara.Encryptor.Common.Localization;
using Brilara.Encryptor.Common.Services;
using Brilara.Encryptor.Common.Storage;
using Brilara.Encryptor.Common.Storage.Fonts;
using Brilara.Encryptor.Common.Storage.Options;
using Brilara.Encryptor.Common.ViewModels;
using Brilara.Encryptor.Crypto;
using Brilara.MVVM;
using Brilara.MVVM.Avalonia.Dialogs;
using Brilara.MVVM.Avalonia.Extensions;
using System.Net.Http;
using System.Reflection.PortableExecutable;
using Window = Avalonia.Controls.Window;

namespace Brilara.Encryptor.Views;

public partial class MainWindow : Window
{
		
}
