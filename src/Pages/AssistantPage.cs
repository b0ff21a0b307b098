/*
 * Shows a chat with the institute assistant. The conversation is kept in the shared `M.Chat` list
 * rather than on the page. A typed question or a tapped chip goes through `Ask`, which adds the
 * user's turn, sets `typing` and re-renders. It then awaits `M.Site.Ask` and appends either the
 * reply or a fallback message with a WhatsApp link. Finally it clears `typing`, re-renders and
 * completes any pending `answered` task. `Render` rebuilds every bubble and chip from `M.Chat` on
 * each call, so the list is the single source of what the page shows.
 */
#nullable enable
using DrariDor.Data;
using DrariDor.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DrariDor.Pages
{
    public sealed class AssistantPage : PageView
    {
        /// <summary>
        /// Holds one element per chat message plus the typing indicator; `Render` clears and
        /// refills it every time.
        /// </summary>
        readonly Stack messages = new() { Spacing = 14 };
        readonly ScrollViewer scroll;
        /// <summary>
        /// Receives the chips of the latest bot reply; `chipsBar` wraps it and is collapsed
        /// whenever it ends up empty.
        /// </summary>
        readonly WrapPanel chips = new();
        readonly Border chipsBar = new();
        readonly TextBox input = new() { AcceptsReturn = false, TextWrapping = TextWrapping.Wrap, MaxHeight = 120 };
        readonly Button send;
        /// <summary>
        /// True while a request is in flight. It blocks further `Ask` calls, disables the send
        /// button, hides the chips and adds the animated dots in `Render`.
        /// </summary>
        bool typing;

        public override string Title => L.T("المساعد", "Assistant");
        public override bool ShowWhatsApp => false;

        public AssistantPage()
        {
            // Seeds the greeting only when the list is empty, so a conversation already held in
            // `M.Chat` is shown again when the page is rebuilt.
            if (M.Chat.Count == 0) M.Chat.Add(Greeting());

            var avatar = new Border
            {
                Width = 50, Height = 50, CornerRadius = new(25), Background = Brushes.White,
                Padding = new(4),
                Child = new Image
                {
                    Source = ImageCache.Local("Assets/logo.png"),
                    FlowDirection = System.Windows.FlowDirection.LeftToRight
                }
            };

            var text = Ui.V(2,
                Ui.With(Ui.HeadText(L.T("مساعد المعهد", "Institute assistant"), 19),
                    t => t.Foreground = Brushes.White),
                Ui.With(Ui.Text(L.T("بيرد فوراً من بيانات موقع المعهد",
                        "Answers instantly from the institute's website"), 14),
                    t => t.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xD9, 255, 255, 255)))
            );

            var reset = Ui.Plain(Ui.H(8,
                Ui.With(Ui.Glyph(Ic.Refresh, 15), g => g.Foreground = Brushes.White),
                Ui.With(Ui.HeadText(L.T("محادثة جديدة", "New chat"), 14, null, null, false),
                    t => t.Foreground = Brushes.White)),
                () =>
                {
                    // Resets the shared conversation to just the greeting and redraws, bringing
                    // the topic chips back.
                    M.Chat.Clear(); M.Chat.Add(Greeting()); Render();
                },
                L.T("ابدأ من جديد", "Start over"));

            var top = new Border
            {
                Child = Ui.M(Ui.Contain(Ui.Spread(Ui.H(14, avatar, text), reset, VerticalAlignment.Center), 900,
                             32), 0, 14, 0, 14)
            };
            // A resource reference rather than a fixed brush, so the header follows theme changes
            // at runtime.
            top.SetResourceReference(Border.BackgroundProperty, "Brand");

            scroll = Ui.Scroll(Ui.M(Ui.Contain(messages, 900,
                             32), 0, 24, 0, 24));
            // Hands the message scroller to the base page through its `Scroller` property.
            Scroller = scroll;

            // Offered choices sit above the input as a tray of chips.
            chipsBar.Child = Ui.M(Ui.Contain(chips, 900,
                                    32), 0, 10, 0, 4);
            chipsBar.SetResourceReference(Border.BorderBrushProperty, "Line");
            chipsBar.BorderThickness = new(0, 1, 0, 0);

            // The send glyph is mirrored in Arabic.
            send = Ui.Btn("PrimaryButton",
                Ui.With(Ui.Glyph(Ic.Send, 18), g => g.RenderTransform = new System.Windows.Media.ScaleTransform(L.Ar ? -1 : 1, 1, 9, 9)),
                Send);
            send.Width = 54;
            send.Padding = new(0);
            send.SetResourceReference(Control.BackgroundProperty, "Brand");
            send.Foreground = Brushes.White;
            AutomationProperties.SetName(send, L.T("إرسال", "Send"));
            input.KeyDown += (_, e) =>
            {
                // Enter without Shift submits. Marking the event handled stops the text box from
                // acting on the same key.
                if (e.Key == System.Windows.Input.Key.Enter &&
                    System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Shift)
                {
                    Send();
                    e.Handled = true;
                }
            };

            var row = new Grid();
            // The star column lets the input field take all remaining width; the auto column sizes
            // to the fixed-width send button.
            row.ColumnDefinitions.Add(new() { Width = new(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new() { Width = GridLength.Auto });

            var field = Forms.Field(input, L.T("اكتب سؤالك…", "Type your question…"));
            Grid.SetColumn(send, 1);
            send.Margin = new(10, 0, 0, 0);
            row.Children.Add(field);
            row.Children.Add(send);

            var note = Ui.Text(L.T("الأسئلة بتتسجل من غير اسمك أو رقمك عشان نحسّن الردود.",
                                     "Questions are logged without your name or number to improve answers."),
                               12, "Muted");

            var dock = new Border
            {
                Child = Ui.M(Ui.Contain(Ui.V(8, row, note), 900, 32), 0, 12, 0, 12)
            };
            dock.SetResourceReference(Border.BackgroundProperty, "Elevated");

            var layout = new Grid();
            layout.RowDefinitions.Add(new() { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new() { Height = new GridLength(1, GridUnitType.Star) });
            layout.RowDefinitions.Add(new() { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new() { Height = GridLength.Auto });
            // `top` keeps the default row 0. Row 1 is the star row, so only the message area
            // stretches.
            Grid.SetRow(scroll, 1); Grid.SetRow(chipsBar, 2); Grid.SetRow(dock, 3);
            layout.Children.Add(top);
            layout.Children.Add(scroll);
            layout.Children.Add(chipsBar);
            layout.Children.Add(dock);
            Content = layout;
            Render();
            // Started without awaiting; `WarmUp` swallows its own failures, so nothing is left
            // unobserved.
            _ = WarmUp();
        }

        /// <summary>Course names make replies concrete, so fetch them in the background once.</summary>
        static async System.Threading.Tasks.Task WarmUp()
        {
            // Fetches only when no courses are known yet. Any exception is ignored so the chat
            // still works without the list.
            if (M.KnownCourses.Count == 0)
                try { await M.Courses(); } catch { }
        }

        static ChatMessage Greeting()
        {
            // Each tuple carries an intent key plus Arabic and English labels. The key becomes the
            // chip's intent with an empty question, so tapping it sends the intent rather than
            // free text.
            var chips = new (string key, string ar, string en)[]
            {
                ("courses", "الدورات والأسعار", "Courses & prices"),
                ("mode", "أونلاين ولا حضوري؟", "Online or onsite?"),
                ("certificate", "الشهادات والتحقق", "Certificates"),
                ("register", "التسجيل والدفع", "Enrolment & payment"),
                ("contact", "العنوان والتواصل", "Address & contact"),
                ("refund", "سياسة الاسترداد", "Refund policy"),
                ("partnership", "شراكات للأندية", "Club partnerships"),
            };
            // `false` marks the message as coming from the assistant, matching `FromUser`.
            return new ChatMessage(
                false,
                L.T("أهلاً بيك في أكاديمية هاربورفيو للياقة البدنية 👋 اسألني عن الدورات وأسعارها ومدتها، أو التسجيل والشهادات، أو اختار من تحت.",
                    "Welcome to the Harborview Academy of Physical Fitness 👋 Ask me about courses, prices, duration, enrolment or certificates — or pick a topic below."))
            { Chips = chips.Select(c => new ChatChip(L.T(c.ar, c.en), c.key, "")).ToList() };
        }

        void Render()
        {
            // Nothing is updated incrementally; every render rebuilds all bubbles from `M.Chat` in
            // order.
            messages.Children.Clear();
            foreach (var m in M.Chat) messages.Children.Add(Bubble(m));
            if (typing) messages.Children.Add(Typing());

            chips.Children.Clear();
            var last = M.Chat.LastOrDefault();
            // Chips appear only when idle and when the newest message is the assistant's, so they
            // vanish once the user has replied.
            if (!typing && last is not null && !last.FromUser)
            {
                foreach (var chip in last.Chips)   // the site's .chip: pill, brand border/text
                {
                    var pill = Ui.Box(Ui.With(Ui.HeadText(chip.Label, 14,
                        Theme.Dark ? "CyanText" : null, null, false),
                        t => { if (!Theme.Dark) t.Foreground = Theme.B(Theme.Navy); }),
                        "Elevated", null, 99,
                        new Thickness(16, 6, 16, 7), 1);
                    pill.BorderThickness = new(1);
                    if (Theme.Dark) pill.SetResourceReference(Border.BorderBrushProperty, "CyanText");
                    else
                    {
                        pill.BorderBrush = Theme.B(Theme.Navy);
                    }
                    // Picks what to send. A chip's `Q` is used when present. Otherwise the label
                    // becomes the question if there is no intent, or the question is left empty
                    // and the intent alone is sent. For the greeting's "courses" chip this gives
                    // question "", intent "courses", shown text "Courses & prices".
                    chips.Children.Add(Ui.M(
                        Ui.Plain(pill, () => Ask(chip.Q.Length > 0 ? chip.Q :
                            chip.Intent.Length == 0 ? chip.Label : "", chip.Intent, chip.Label), chip.Label),
                        0, 0, 8, 8));
                }
            }
            // Collapsing the bar avoids an empty bordered strip above the input.
            chipsBar.Visibility = chips.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            send.IsEnabled = !typing;
            // Deferred to Loaded priority so the new children are laid out before scrolling, and
            // the view lands on the newest message.
            Dispatcher.BeginInvoke(new Action(() => scroll.ScrollToEnd()), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        void Send()
        {
            // Whitespace-only input is ignored and leaves the box untouched; otherwise the box is
            // cleared and the trimmed text is both sent and shown.
            string q = input.Text.Trim();
            if (q.Length == 0) return;
            input.Text = "";
            Ask(q, "", q);
        }

        async void Ask(string question, string intent, string shown)
        {
            // Ignores calls while a reply is pending, and calls with neither a question nor an
            // intent.
            if (typing || (question.Length == 0 && intent.Length == 0)) return;
            // Send the recent turns so the server can tell what a follow-up refers to.
            var history = M.Chat.TakeLast(8).Select(m =>
                ((m.FromUser ? "user" : "assistant"), m.Text)).ToList();
            M.Chat.Add(new ChatMessage(true, shown));
            typing = true;
            Render();
            try
            {
                // The current UI language goes with the request.
                M.Chat.Add(await M.Site.Ask(question, intent, history, L.Lang));
            }
            catch
            {
                // Any failure becomes an assistant message carrying a WhatsApp link button, so the
                // conversation still ends on a bot turn and chips logic stays consistent.
                M.Chat.Add(new ChatMessage(false,
                        L.T("حصلت مشكلة. جرّب تاني، أو كلّمنا على واتساب.",
                            "Something went wrong. Try again, or message us on WhatsApp."))
                { Links = new[] { new ChatLink(L.T("واتساب", "WhatsApp"), Contact.WhatsApp(""), "whatsapp") } });
            }
            typing = false;
            Render();
            // Completes a waiter set up by `AskForShots`, if any. `TrySetResult` does not throw
            // when the task is already complete.
            answered?.TrySetResult();
        }

        /// <summary>Asks the bot on a topic and finishes once it has answered.</summary>
        internal System.Threading.Tasks.Task AskForShots(string intent, string label)
        {
            // A fresh source each call. If a request is already pending, `Ask` returns at once and
            // this task completes when that earlier request finishes.
            answered = new System.Threading.Tasks.TaskCompletionSource();
            Ask("", intent, label);
            return answered.Task;
        }

        /// <summary>Finishes when the bot has answered a question the panel asked.</summary>
        System.Threading.Tasks.TaskCompletionSource? answered;

        UIElement Bubble(ChatMessage m)
        {
            // Direction is chosen from the message text itself, not the UI language, so an English
            // reply reads left to right inside the Arabic UI.
            bool ar = Ui.IsRightToLeft(m.Text);

            var textBlock = new TextBlock
            {
                FontFamily = Theme.Body, FontSize = 16, TextWrapping = TextWrapping.Wrap,
                LineHeight = 27, FlowDirection = ar ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight,
            };
            // The user's words are always white.
            if (m.FromUser) textBlock.Foreground = Brushes.White;
            else textBlock.SetResourceReference(TextBlock.ForegroundProperty, "Text");
            // Only assistant messages get clickable URLs.
            Linkify(m.Text, textBlock.Inlines, links: !m.FromUser);

            var bubble = new Border
            {
                Child = textBlock,
                Padding = new(16, 11, 16, 12),
                CornerRadius = m.FromUser ? new(16, 4, 16, 16) : new(4, 16, 16, 16),
                BorderThickness = new(m.FromUser ? 0 : 1)
            };
            bubble.SetResourceReference(Border.BackgroundProperty, m.FromUser ? "UserBubble" : "BotBubble");
            bubble.SetResourceReference(Border.BorderBrushProperty, "Line");

            // The 660 cap applies to the whole stack, so the bubble, cards and links share one
            // width limit.
            var stack = new Stack
            {
                Spacing = 10, MaxWidth = 660,
                HorizontalAlignment = m.FromUser ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left
            };
            bubble.HorizontalAlignment = m.FromUser ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
            stack.Children.Add(bubble);

            foreach (var card in m.Cards)
            {
                // The Enrol button exists only when the card has a buy URL; otherwise null is
                // passed in its place.
                var actions = Ui.H(8,
                    ChatButton(L.T("التفاصيل", "Details"), "", () => R.Site(card.Url, card.Title)),
                    card.Buy.Length > 0 ? ChatButton(L.T("سجّل", "Enrol"), "primary", () => R.Site(card.Buy, card.Title)) : null);
                // Price and meta lines are passed as null when their strings are empty.
                var cardStack = Ui.V(4,
                    Ui.Plain(Ui.HeadText(card.Title, 16, "Text", FontWeights.ExtraBold), () => R.Site(card.Url, card.Title)),
                    card.Price.Length > 0 ? Ui.HeadText(card.Price, 15, "CyanText") : null,
                    card.Meta.Length > 0 ? Ui.Text(card.Meta, 14, "Muted") : null,
                    Ui.M(actions, 0, 6, 0, 0));
                stack.Children.Add(Ui.Box(cardStack,
                    "Elevated", "Line", 12, new Thickness(14, 12, 14, 12), 1));
            }

            if (m.Links.Count > 0)
            {
                var links = new WrapPanel();
                // Each link's `Kind` selects its button style in `ChatButton`.
                foreach (var l in m.Links)
                    links.Children.Add(Ui.M(ChatButton(l.Label, l.Kind, () => R.Site(l.Url, l.Label)), 0, 0, 8, 8));
                stack.Children.Add(links);
            }

            return stack;
        }

        /// <summary>Turns URLs in the bot's replies into site links; the user's
        /// own text stays plain.</summary>
        static void Linkify(string text, InlineCollection into, bool links)
        {
            // User text is added as one plain run with no URL scanning.
            if (!links) { into.Add(new Run(text)); return; }
            int last = 0;
            // Matches http or https followed by a run of characters other than whitespace, angle
            // brackets, double quotes or parentheses.
            foreach (Match m in System.Text.RegularExpressions.Regex.Matches(text,
                         @"https?://[^\s<>""()]+"))
            {
                if (m.Index > last) into.Add(new Run(text[last..m.Index]));
                string url = m.Value.TrimEnd('.', '،', ',', ')');
                var h = new System.Windows.Documents.Hyperlink(new Run(url))
                { Cursor = System.Windows.Input.Cursors.Hand };
                h.SetResourceReference(System.Windows.Documents.TextElement.ForegroundProperty, "CyanText");
                h.Click += (_, _) => R.Site(url, url);
                into.Add(h);
                // Advances by the trimmed length, so in the example the "." is emitted as plain
                // text in the next run.
                last = m.Index + url.Length;
            }
            // Adds any text after the last link, or the whole string when no URL matched.
            if (last < text.Length) into.Add(new Run(text[last..]));
        }

        static Button ChatButton(string label, string kind, Action click)
        {
            var text = Ui.HeadText(label, 14, null, null, false);
            var border = new Border
            {
                CornerRadius = new(99), Padding = new(16, 6, 16, 7),
                BorderThickness = new(kind.Length == 0 ? 1 : 0)
            };
            UIElement content = text;
            if (kind == "whatsapp")
            {
                border.Background = Theme.B(Theme.WhatsApp);
                // On the green WhatsApp background, dark theme uses the page colour for the text
                // and light theme uses white.
                text.Foreground = Theme.Dark ? Theme.B(Theme.DarkPage) : Brushes.White;
                var icon = Ui.WhatsAppIcon(15);
                // The icon reuses the text brush so mark and label always match.
                icon.Fill = text.Foreground;                    // the brand mark, in ink
                content = Ui.H(6, icon, text);
            }
            else if (kind == "primary")
            {
                border.SetResourceReference(Border.BackgroundProperty, "Brand");
                text.Foreground = Brushes.White;
            }
            else
            {
                border.SetResourceReference(Border.BackgroundProperty, "Elevated");
                border.SetResourceReference(Border.BorderBrushProperty, "Line");
                text.SetResourceReference(TextBlock.ForegroundProperty, "Text");
            }
            border.Child = content;
            return Ui.Plain(border, click, label);
        }

        static UIElement Typing()
        {
            // Three dots fade from 0.25 to full opacity over half a second and back, forever. They
            // start 0, 0.15 and 0.3 seconds apart, producing a rolling wave.
            var dots = Ui.H(6,
                Enumerable.Range(0, 3).Select(i =>
                {
                    var d = new Ellipse { Width = 8, Height = 8 };
                    d.SetResourceReference(Shape.FillProperty, "Muted");
                    d.BeginAnimation(System.Windows.UIElement.OpacityProperty,
                        new System.Windows.Media.Animation.DoubleAnimation(0.25, 1, TimeSpan.FromSeconds(0.5))
                        { AutoReverse = true, RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever,
                          BeginTime = TimeSpan.FromSeconds(i * 0.15) });
                    return (UIElement)d;
                }).ToArray());

            // Uses the same corner shape, colours and left alignment as an assistant bubble, so it
            // reads as the bot typing.
            var bubble = new Border
            {
                Child = dots,
                Padding = new(18, 14, 18, 14), CornerRadius = new(4, 16, 16, 16),
                BorderThickness = new(1), HorizontalAlignment = System.Windows.HorizontalAlignment.Left
            };
            bubble.SetResourceReference(Border.BackgroundProperty, "BotBubble");
            bubble.SetResourceReference(Border.BorderBrushProperty, "Line");
            return bubble;
        }
    }
}
