/*
 * Shows a two-button confirmation dialog whose texts, button brushes and actions are properties on
 * the control, which is its own DataContext. Every constructor except the parameterless one goes
 * through Init. Init applies default texts and colours, then overrides them with any non-null
 * arguments, and the Set methods change single groups afterwards. Accept and cancel clicks run
 * their stored actions and do nothing when none is set. Closing runs the close action once, or
 * hides the dialog through EventCenter.
 */
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.ViewModel;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace JalreRix.Views.Page.Dialog;

/// <summary>
/// Interaction logic for DoubleCheckDialog.xaml
/// </summary>
public partial class DoubleCheckDialog : UserControl
{
    public string Title { get; set; }
    public string MsgContent { get; set; }
    public string AcBtnContent { get; set; }
    public string CaBtnContent { get; set; }
    public Action onClickCancel { get; set; }
    public Action onClickAcc { get; set; }
    public Action onClickCloseEvent { get; set; }
    public Brush CancelColor { get; set; }
    public Brush AccColor { get; set; }
    public DoubleCheckDialog()
    {
        InitializeComponent();
        DataContext = this;
    }
    public DoubleCheckDialog(string title, string msg)
    {
        InitializeComponent();
        DataContext = this;
        Init(title, msg);

    }
    /// <summary>
    /// Mind the argument order. This overload and the next two take the accept action before the
    /// cancel action, while the overload with clickClose takes cancel first. All of them pass
    /// cancel, then accept, to Init.
    /// </summary>
    public DoubleCheckDialog(string title, string msg, Action clickAccept, Action clickCancel)
    {
        InitializeComponent();
        DataContext = this;
        Init(title, msg, null, null, null, clickCancel, clickAccept);
    }
    public DoubleCheckDialog(string title, string msg, string cancelBtn, string acceptBtn, Action clickAccept, Action clickCancel)
    {
        InitializeComponent();
        DataContext = this;
        Init(title, msg, cancelBtn, acceptBtn, null, clickCancel, clickAccept);
    }
    public DoubleCheckDialog(string title, string msg, string cancelBtn, string acceptBtn, Action clickAccept, Action clickCancel, string img)
    {
        InitializeComponent();
        DataContext = this;
        Init(title, msg, cancelBtn, acceptBtn, img, clickCancel, clickAccept);
    }
    public DoubleCheckDialog(string title, string msg, string cancelBtn, string acceptBtn, Action clickCancel, Action clickAccept, Action clickClose)
    {
        InitializeComponent();
        DataContext = this;
        Init(title, msg, cancelBtn, acceptBtn, null, clickCancel, clickAccept, clickClose);
    }

    /// <summary>
    /// Each code goes through GetColor, so an unparsable string becomes a white brush rather than
    /// an error.
    /// </summary>
    public void SetBtnColor(string cancelColor, string acceptColor)
    {
        CancelColor = GetColor(cancelColor);
        AccColor = GetColor(acceptColor);
    }

    public void SetBtnContent(string cancelBtn, string acceptBtn)
    {
        CaBtnContent = cancelBtn;
        AcBtnContent = acceptBtn;
    }

    public void SetMsgContent(string msg)
    {
        MsgContent = msg;
    }

    public void SetClickAction(Action clickCancel, Action clickAccept)
    {
        onClickCancel = clickCancel;
        onClickAcc = clickAccept;
    }

    public void SetClickCloseAction(Action clickClose)
    {
        onClickCloseEvent = clickClose;
    }

    /// <summary>
    /// The defaults are OK and Cancel with fixed hex brushes. A null button text keeps its default,
    /// a null close action keeps any close action set earlier, and a null image path leaves the
    /// icon untouched.
    /// </summary>
    public void Init(string title, string msg, string cancelBtn = null, string acceptBtn = null, string imgPath = null, Action clickCancel = null, Action clickAccept = null, Action clickClose = null)
    {
        Title = title;
        CancelColor = GetColor("#7f95b9");
        AccColor = GetColor("#85a153");
        AcBtnContent = "OK";
        CaBtnContent = "Cancel";
        if (acceptBtn != null)
        {
            AcBtnContent = acceptBtn;
        }
        if (cancelBtn != null)
        {
            CaBtnContent = cancelBtn;
        }
        MsgContent = msg;
        onClickCancel = clickCancel;
        onClickAcc = clickAccept;
        if (clickClose != null)
        {
            onClickCloseEvent = clickClose;
        }
        if (imgPath != null)
        {
            SetIcon(imgPath);
        }
    }
    /// <summary>
    /// Exceptions from building the image are not caught here, so they reach whichever constructor
    /// or caller invoked it.
    /// </summary>
    public void SetIcon(string path)
    {
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.UriSource = new Uri("pack://application:,,," + path);
        bitmap.EndInit();

        Icon.Source = bitmap;
    }

    void Dismiss(object sender, System.Windows.RoutedEventArgs e)
    {
        // The close action is cleared after it runs, so a later dismiss hides the dialog instead.
        if (onClickCloseEvent != null)
        {
            onClickCloseEvent?.Invoke();
            onClickCloseEvent = null;
        }
        else
        {
            Singleton<EventCenter>.Instance.HideDialog();
        }
    }

    private void OnClickAccept(object sender, System.Windows.RoutedEventArgs e)
    {
        if (onClickAcc != null)
        {
            onClickAcc?.Invoke();
        }
        else
        {
            return;
        }
    }

    private void OnClickCancel(object sender, System.Windows.RoutedEventArgs e)
    {
        if (onClickCancel != null)
        {
            onClickCancel?.Invoke();
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// Parses colour names or hex codes such as "#7f95b9" through ColorConverter. Only a
    /// FormatException is mapped to white; other exceptions propagate.
    /// </summary>
    public SolidColorBrush GetColor(string colorCode)
    {
        try
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(colorCode));
        }
        catch (FormatException)
        {
            return new SolidColorBrush(Colors.White);
        }
    }
}
