/*
 * Shows a single-button alert whose title, message and button text are properties on the control,
 * which is its own DataContext. The short constructor makes the button hide the current dialog
 * through the shared EventCenter. The longer one takes the button action, an optional close action
 * and a flag that shows a check icon. Closing runs the close action once, or hides the dialog if
 * none is set, then requests user info.
 */
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.ViewModel;
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace JalreRix.Views.Page.Dialog;

/// <summary>
/// Interaction logic for AlertDialog.xaml
/// </summary>
public partial class AlertDialog : UserControl
{
    public string Title { get; set; }
    public string MsgContent { get; set; }
    public string BtnContent { get; set; }
    public Action onClickEvent { get; set; }
    public Action onClickCloseEvent { get; set; }

    public AlertDialog(string title, string msg)
    {
        InitializeComponent();
        DataContext = this;
        Title = title;
        MsgContent = msg;
        BtnContent = "OK";
        onClickEvent = () =>
        {
            Singleton<EventCenter>.Instance.HideDialog();
        };
    }

    public AlertDialog(string title, string content, string btnContent, Action clickEvent, Action clickClose = null, bool check = false)
    {
        InitializeComponent();
        DataContext = this;
        Title = title;
        BtnContent = btnContent;
        MsgContent = content;
        onClickEvent = clickEvent;
        if (clickClose != null)
        {
            onClickCloseEvent = clickClose;
        }
        if (check)
        {
            SetIcon("/Resources/img/ic_check_circle.png");
        }
    }

    /// <summary>
    /// The path is appended to the WPF pack application URI, so it must start with a slash, as in
    /// "/Resources/img/ic_check_circle.png". Any exception while loading leaves the previous icon
    /// in place.
    /// </summary>
    public void SetIcon(string path)
    {
        try
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri("pack://application:,,," + path);
            bitmap.EndInit();

            Icon.Source = bitmap;
        }
        catch (Exception)
        { }
    }

    void Dismiss(object sender, System.Windows.RoutedEventArgs e)
    {
        // A set close action runs once and is then cleared, so a second dismiss hides the dialog
        // instead. User info is requested after either branch.
        if (onClickCloseEvent != null)
        {
            onClickCloseEvent?.Invoke();
            onClickCloseEvent = null;
        }
        else
        {
            Singleton<EventCenter>.Instance.HideDialog();
        }
        AppState.Shared.MAuth.GetUserInfo(3, 10);
    }

    private void OnClickButton(object sender, System.Windows.RoutedEventArgs e)
    {
        if (onClickEvent != null)
        {
            onClickEvent?.Invoke();
        }
        else
        {
            return;
        }
    }
}
