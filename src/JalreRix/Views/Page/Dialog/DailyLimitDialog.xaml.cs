/*
 * Shows a daily-limit notice with a live hh:mm:ss countdown and a button that stops the countdown,
 * hides this dialog and opens PurchaseDialog. The seconds constructor stores the remaining time
 * and the free data size, then starts a countdown that ticks once a second and writes the new text
 * into the RemainTime element through the application dispatcher. StartCountdown and StopCountdown
 * share one CancellationTokenSource, so starting again cancels any earlier loop.
 */
using JalreRix.Components.Utils;
using JalreRix.Data;
using JalreRix.ViewModel;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace JalreRix.Views.Page.Dialog;

/// <summary>
/// Interaction logic for DailyLimitDialog.xaml
/// </summary>
public partial class DailyLimitDialog : UserControl
{
    public string Title { get; set; }
    public string MsgContent { get; set; }
    public string BtnContent { get; set; }
    public Action onClickEvent { get; set; }
    public Action onClickCloseEvent { get; set; }
    public string RemainingTime { get; set; }
    public long remainTimeSec { get; set; }
    public long FreeDataSize { get; set; }
    public DailyLimitDialog(string title, string msg)
    {
        InitializeComponent();
        DataContext = this;
        Title = title;
        MsgContent = msg;
        BtnContent = "OK";
        onClickEvent = () =>
        {
            StopCountdown();
            Singleton<EventCenter>.Instance.HideDialog();
            Singleton<EventCenter>.Instance.ShowDialog(new PurchaseDialog());
        };
    }
    public DailyLimitDialog(long remainingtime, long size, Action clickEvent)
    {
        InitializeComponent();
        DataContext = this;
        onClickEvent = clickEvent;
        RemainingTime = FormatRemainingTime(remainingtime);
        remainTimeSec = remainingtime;
        FreeDataSize = size;
        onClickEvent = () =>
        {
            StopCountdown();
            Singleton<EventCenter>.Instance.HideDialog();
            Singleton<EventCenter>.Instance.ShowDialog(new PurchaseDialog());
        };
        StartCountdown(remainingtime);
    }
    public void StartCountdown(long seconds)
    {
        // The count is reset before the old loop is cancelled and a new token is made. The
        // returned task is discarded, so nothing awaits it.
        remainTimeSec = seconds;
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        _ = CountdownAsync(_cts.Token);
    }

    public void StopCountdown()
    {
        _cts?.Cancel();
    }

    private async Task CountdownAsync(CancellationToken token)
    {
        // Cancelling the token ends the loop, either at this check or by ending the pending delay
        // early. The counter drops by one after each one-second wait, and Dispatcher.Invoke keeps
        // the RemainTime update on the UI thread.
        while (remainTimeSec > 0 && !token.IsCancellationRequested)
        {
            await Task.Delay(1000, token);
            remainTimeSec--;
            Application.Current.Dispatcher.Invoke(() =>
            {
                RemainTime.Text = FormatRemainingTime(remainTimeSec);
            });
        }
    }

    private CancellationTokenSource _cts;

    public void SetIcon(string path)
    {
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.UriSource = new Uri("pack://application:,,," + path);
        bitmap.EndInit();

        Icon.Source = bitmap;
    }

    /// <summary>
    /// Splits the seconds into zero-padded hours, minutes and seconds. For example, 3725 gives 1
    /// hour, then 125 % 3600 / 60 = 2 minutes and 5 seconds, so "01:02:05". Hours above 99 take
    /// more digits, so 360000 gives "100:00:00".
    /// </summary>
    public string FormatRemainingTime(long totalSeconds)
    {
        var hours = totalSeconds / 3600;
        var minutes = (totalSeconds % 3600) / 60;
        var seconds = (totalSeconds % 3600) % 60;
        return $"{hours:D2}:{minutes:D2}:{seconds:D2}";
    }
    void Dismiss(object sender, System.Windows.RoutedEventArgs e)
    {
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
