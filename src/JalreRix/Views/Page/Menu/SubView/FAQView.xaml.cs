/*
 * Builds an accordion of FAQ entries in code. Each question–answer pair becomes a bold Expander
 * whose content is a wrapped grey TextBlock, followed by a Separator in AccordionPanel.
 * Expander_Expanded keeps only one entry open by collapsing every other Expander among the panel's
 * children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JalreRix.Views.Page.Menu.SubView;

/// <summary>
/// Interaction logic for FAQView.xaml
/// </summary>
public partial class FAQView : UserControl
{
    /// <summary>
    /// The keys are the expander headers and the values are the answer texts. Because keys must be
    /// unique, adding a question whose text already exists throws when the view is constructed.
    /// </summary>
    private Dictionary<string, string> expanderData = new()
    {
        { "Why do I need to use a VPN?",
            "The encryption technology used with a VPN means that providers and outside internet users can’t see which websites or online resources you visit. Plus, your real IP address won’t show.it’s replaced with the address of the VPN server’s country or region. This lets you safely view any content, no matter where you are."
        },
        { "Is is free?", "You can use JalreRix for free with no registration needed. You can connect to many popular locations without time or data limits."  },
        { "Where is my password?","Account registration happens automatically, and an email with your password and confirmation will be sent to the email address you provided. If you don’t see it in your inbox, check your spam folder—it might be there." },
        { "How can I use the app without limits?","To use all the app’s features without restrictions or ads, you need premium access. To get it, click the “Get Premium” button at the bottom of the main app window and make a purchase."},
        { "Do you track users?","Our company doesn’t keep logs of your online activity, connection dates, IP addresses, or any other sensitive data. We’re not required to monitor our users or work with any intelligence agencies, so we can fully protect our customers’ privacy." }
    };

    public FAQView()
    {
        InitializeComponent();
        CreateExpanders();
    }

    private void CreateExpanders()
    {
        // Clearing first means a repeated call rebuilds the list rather than appending a second
        // copy. With five entries the panel ends with ten children, alternating Expander and
        // Separator.
        AccordionPanel.Children.Clear();

        foreach (var item in expanderData)
        {
            var expander = new Expander
            {
                Header = item.Key,
                FontSize = 16,
                FontWeight = FontWeights.Bold
            };

            var content = new TextBlock
            {
                Text = item.Value,
                Foreground = Brushes.Gray,
                FontWeight = FontWeights.Regular,
                FontSize = 14,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(15, 0, 0, 0),
            };

            expander.Content = content;

            AccordionPanel.Children.Add(expander);
            AccordionPanel.Children.Add(new Separator());
        }
    }

    private void Expander_Expanded(object sender, RoutedEventArgs e)
    {
        var expandedExpander = sender as Expander;

        // The type test skips Separators, and the sender itself is left as it is. If the sender is
        // not an Expander, the cast gives null and every Expander is collapsed.
        foreach (var item in AccordionPanel.Children)
        {
            if (item is Expander expander && expander != expandedExpander)
            {
                expander.IsExpanded = false;
            }
        }
    }

}
