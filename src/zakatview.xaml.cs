/*
 * Computes an amount due on net holdings against a gold or silver threshold, using prices fetched
 * from two web services. When the control loads, LoadPricesAsync stores per-gram gold and silver
 * prices in two fields, then swaps the loading panel for the input form, or shows an error and a
 * retry button. Calculate_Click sums the asset and debt boxes through ParseNumber and compares the
 * net with the chosen metal's threshold. When the net reaches the threshold, it shows one fortieth
 * of the net. The input boxes accept only digits and show them as Persian digits, which
 * ParseNumber maps back before parsing.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace PrayerWidget
{
    public partial class ZakatView : UserControl
    {
        /// <summary>
        /// Both prices stay zero until a load stores them. Calculate_Click multiplies them by gram
        /// weights, so each is treated as a price per gram. A failed retry does not reset them, so
        /// values from an earlier load stay.
        /// </summary>
        private double _goldPrice = 0;
        private double _silverPrice = 0;
        /// <summary>
        /// Holds the owner text from before the first temporary message, so overlapping messages
        /// restore the real name and not a message. It is null when no message is up.
        /// </summary>
        private string? _ownerNameBeforeMessage;

        public ZakatView()
        {
            InitializeComponent();
            // The reference text does not depend on prices, so it is filled in at construction,
            // before any download starts.
            LoadZakatInfo();
            // WPF raises Loaded again whenever the control re-enters the visual tree, so the
            // prices are fetched again each time.
            Loaded += ZakatView_Loaded;
        }

        private async void ZakatView_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadPricesAsync();
        }

        private async Task LoadPricesAsync()
        {
            try
            {
                // A new handler and client are made for each load and disposed when it ends. The
                // 15-second timeout turns a stalled request into an exception for the catch below.
                using var handler = new HttpClientHandler { AllowAutoRedirect = true, MaxAutomaticRedirections = 5 };
                using var http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(15) };
                http.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0");

                // دریافت قیمت طلای 24 عیار
                var goldReq = new HttpRequestMessage(HttpMethod.Get, "https://www.brsapi.ir/Api/Market/Gold_Currency.php?key=YOUR_API_KEY&hist=1");
                goldReq.Headers.Add("Referer", "https://www.brsapi.ir/");
                var goldResp = await http.SendAsync(goldReq);
                if (goldResp.IsSuccessStatusCode)
                {
                    var json = await goldResp.Content.ReadAsStringAsync();
                    using var data = JsonDocument.Parse(json);
                    // Expects a root object with a gold array whose items have name and price, and
                    // a missing property throws into the catch. A failed status, or no matching
                    // item, leaves the gold price unchanged, which is zero on a first load.
                    foreach (var item in data.RootElement.GetProperty("gold").EnumerateArray())
                    {
                        if (item.GetProperty("name").GetString() == "طلای 24 عیار")
                        {
                            _goldPrice = item.GetProperty("price").GetDouble();
                            break;
                        }
                    }
                }

                // دریافت قیمت نقره
                var silverReq = new HttpRequestMessage(HttpMethod.Get, "https://api.priceshekarpour.com/v1/silver");
                silverReq.Headers.Add("Accept", "application/json");
                var silverResp = await http.SendAsync(silverReq);
                if (silverResp.IsSuccessStatusCode)
                {
                    var json = await silverResp.Content.ReadAsStringAsync();
                    using var data = JsonDocument.Parse(json);
                    _silverPrice = data.RootElement.GetProperty("price").GetDouble(); // تومان به ازای هر گرم نقره خالص
                }
                else
                {
                    // جایگزین: قیمت ثابت نقره ۶۵۰۰ تومان
                    _silverPrice = 6500;
                }

                // Reached whenever neither request threw, even if gold was not found. The
                // zero-price guard in Calculate_Click covers that case.
                PriceLoaderPanel.Visibility = Visibility.Collapsed;
                MainFormPanel.Visibility = Visibility.Visible;
            }
            catch (Exception)
            {
                // Network, timeout and JSON failures all end here. The form stays hidden, and
                // ShowError offers a retry.
                ShowError("⛔ دریافت قیمت طلا و نقره با خطا مواجه شد.\nممکن است به دلیل اعمال تحریم اینترنت ایران باشد.\nلطفاً با یک VPN متصل به سوئیچ برای چند لحظه روشن شود و سپس برنامه را باز کنید.");
            }
        }

        /// <summary>
        /// Replaces the loading status with the red message and reveals the retry button, whose
        /// handler runs LoadPricesAsync again.
        /// </summary>
        private void ShowError(string message)
        {
            LoadingStatusText.Inlines.Clear();
            LoadingStatusText.Inlines.Add(new Run(message) { Foreground = Brushes.Red });
            RetryLoadButton.Visibility = Visibility.Visible;
        }

        private async void RetryLoadButton_Click(object sender, RoutedEventArgs e)
        {
            await LoadPricesAsync();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Opens the link through the shell. A failure is swallowed and leaves the event
                // unhandled.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                e.Handled = true;
            }
            catch { }
        }

        private void MainScroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is ScrollViewer sv)
            {
                // A standard wheel notch of 120 moves 40 pixels, and a positive delta scrolls up.
                // Marking the event handled stops the default wheel handling from scrolling again.
                sv.ScrollToVerticalOffset(sv.VerticalOffset - (e.Delta / 3.0));
                e.Handled = true;
            }
        }

        private void InfoScroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender is ScrollViewer sv)
            {
                // Same 40-pixels-per-notch scrolling as the main area.
                sv.ScrollToVerticalOffset(sv.VerticalOffset - (e.Delta / 3.0));
                e.Handled = true;
            }
        }

        private void Calculate_Click(object sender, RoutedEventArgs e)
        {
            // A zero price of the chosen metal means loading never stored it. Without this guard
            // nisab would be zero and any net amount, even zero, would count as due.
            if (RbGold.IsChecked == true ? _goldPrice <= 0 : _silverPrice <= 0)
            {
                MessageBox.Show("قیمت طلا و نقره دریافت نشده است.", "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                double totalAssets = 0;
                double totalDebts = 0;

                // دارایی‌ها
                totalAssets += ParseNumber(TxtGoldSilver.Text);
                totalAssets += ParseNumber(TxtCash.Text);
                totalAssets += ParseNumber(TxtBank.Text);
                totalAssets += ParseNumber(TxtShares.Text);
                totalAssets += ParseNumber(TxtShopGoods.Text);
                totalAssets += ParseNumber(TxtReceivables.Text);
                totalAssets += ParseNumber(TxtHajj.Text);

                // بدهی‌ها
                totalDebts += ParseNumber(TxtChecks.Text);
                totalDebts += ParseNumber(TxtLoans.Text);
                totalDebts += ParseNumber(TxtPeopleDebt.Text);

                // When debts exceed assets the net clamps to zero, which always stays below the
                // positive nisab the guard ensures, so nothing is due.
                double netAssets = Math.Max(0, totalAssets - totalDebts);

                bool useGold = RbGold.IsChecked == true;
                // The multipliers are the gram weights in the info text, 87.479 g of gold or
                // 612.35 g of silver. For example, a gold price of 1,000,000 gives a nisab of
                // 87,479,000.
                double nesab = useGold ? _goldPrice * 87.479 : _silverPrice * 612.35;
                string type = useGold ? "طلا" : "نقره";

                TxtTotalAssets.Text = $"💰 مجموع دارایی: {FormatMoney(totalAssets)} تومان";
                TxtTotalDebts.Text = $"📉 مجموع بدهی: {FormatMoney(totalDebts)} تومان";
                TxtNetAssets.Text = $"💵 دارایی خالص: {FormatMoney(netAssets)} تومان";
                TxtNesab.Text = $"📏 حد نصاب {type}: {FormatMoney(nesab)} تومان";

                if (netAssets < nesab)
                {
                    TxtZakatResult.Text = "❌ به حد نصاب زکات نرسیده‌اید.";
                    TxtZakatResult.Foreground = Brushes.Red;
                    PaymentInfoPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // One fortieth is 2.5 percent, so a net of 100,000,000 gives 2,500,000. A net
                    // exactly equal to the nisab already counts as due.
                    double zakat = netAssets / 40.0;
                    TxtZakatResult.Text = $"💸 مبلغ زکات:\n{FormatMoney(zakat)} تومان";
                    TxtZakatResult.Foreground = Brushes.Green;
                    PaymentInfoPanel.Visibility = Visibility.Visible;
                }

                ResultPanel.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show("خطا در محاسبات: " + ex.Message, "خطا", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CopyCard_Click(object sender, RoutedEventArgs e)
        {
            // Copies only when the box holds text. Otherwise the clipboard and the owner line stay
            // unchanged.
            if (!string.IsNullOrEmpty(TxtCardNumber.Text))
            {
                Clipboard.SetText(TxtCardNumber.Text);
                ShowTemporaryMessage("شماره کارت کپی شد");
            }
        }

        private void CopySheba_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(TxtShebaNumber.Text))
            {
                Clipboard.SetText(TxtShebaNumber.Text);
                ShowTemporaryMessage("شماره شبا کپی شد");
            }
        }

        private void ShowTemporaryMessage(string message)
        {
            // نمایش پیام موقت
            // A message shown while another is still up keeps the name from before the first.
            string originalText = _ownerNameBeforeMessage ??= TxtOwnerName.Text;
            TxtOwnerName.Text = $"✅ {message}";
            TxtOwnerName.Foreground = Brushes.LightGreen;

            // Each call starts its own timer. The first to fire restores the name and clears the
            // saved field, and any later timer writes the same saved name again before stopping.
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (s, args) =>
            {
                TxtOwnerName.Text = originalText;
                _ownerNameBeforeMessage = null;
                // The restore colour is the application resource TextSub, which this cast requires
                // to be a Brush.
                TxtOwnerName.Foreground = (Brush)Application.Current.Resources["TextSub"];
                timer.Stop();
            };
            timer.Start();
        }

        private double ParseNumber(string input)
        {
            // Empty or whitespace-only boxes count as zero.
            if (string.IsNullOrWhiteSpace(input)) return 0;
            // Strips Latin and Arabic commas and spaces, then maps Persian digits to ASCII so
            // invariant parsing works. For example, ۱۲،۵۰۰ becomes 12500.
            string clean = input.Replace(",", "").Replace("،", "").Replace(" ", "")
                .Replace("۰", "0").Replace("۱", "1").Replace("۲", "2").Replace("۳", "3")
                .Replace("۴", "4").Replace("۵", "5").Replace("۶", "6").Replace("۷", "7")
                .Replace("۸", "8").Replace("۹", "9");
            // Text that still fails to parse counts as zero instead of stopping the calculation.
            return double.TryParse(clean, NumberStyles.Any, CultureInfo.InvariantCulture, out double result) ? result : 0;
        }

        private string FormatMoney(double amount)
        {
            // N0 rounds to whole units with the fa-IR culture's grouping, and any Arabic decimal
            // separator in the result becomes a comma.
            return amount.ToString("N0", new CultureInfo("fa-IR")).Replace("٫", ",");
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled rejects typed text holding anything other than ASCII or Persian
            // digits, so separators cannot be typed.
            Regex regex = new Regex("[^0-9۰-۹]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                int caretIndex = textBox.CaretIndex;
                string text = textBox.Text;
                string persianText = "";

                foreach (char c in text)
                {
                    // 1776 is the Unicode code point of the Persian zero, so each ASCII digit maps
                    // to its Persian form. For example, '5' becomes '۵'.
                    if (c >= '0' && c <= '9')
                        persianText += (char)(c + 1776 - '0');
                    else
                        persianText += c;
                }

                // Assigning Text raises TextChanged again. On that pass no ASCII digits remain,
                // the texts match, and the recursion stops.
                if (text != persianText)
                {
                    textBox.Text = persianText;
                    // The conversion keeps the length unchanged, so the caret returns to its
                    // place, and Min only guards the bound.
                    textBox.CaretIndex = Math.Min(caretIndex, persianText.Length);
                }
            }
        }

        private void LoadZakatInfo()
        {
            string info = @"📚 احکام زکات از دیدگاه احناف

رسول خداﷺ فرمودند: اسلام بر پنج ستون استوار است: اقرار به وحدانیت خداوند و رسالت پیامبرﷺ، بر پاداشتن نماز، پرداخت زکات، حج و روزه رمضان. (بخاری و مسلم)

🟡 نصاب طلا: بیست مثقال طلا (۸۷/۴۷۹ گرم).
⚪ نصاب نقره: دویست درهم نقره (۶۱۲/۳۵ گرم).

در صورتی که ارزش مجموع اموال مشمول زکات (پول نقد، طلب‌ها، اموال تجارتی) به حد نصاب برسد و یک سال قمری بگذرد، زکات واجب می‌شود.

🔹 منازل، مغازه‌ها و ماشین‌های کرایه‌ای:
اگر شخصی چند باب منزل و مغازه داشته باشد، در قیمت خود آن‌ها زکات نیست، ولی کرایه‌ای که می‌گیرد جزو دارایی اوست.

🔹 سهام:
سهامی که برای دادوستد خریداری شده، بر اساس ارزش بازاری مشمول زکات است.

🔹 زکات طلا و نقره:
طلا و نقره به هر عنوان (زینت، پس‌انداز یا تجارت) باید زکات آن پرداخت گردد.

🔹 اجناس مغازه:
قیمت روز کالا در موقع محاسبه اعتبار دارد، نه قیمت خرید.

🔹 نحوه محاسبه:
کل دارایی‌ها را محاسبه و بدهکاری‌ها را کسر نموده، یک چهلم (۲.۵٪) آن را به عنوان زکات بپردازید.

🔹 مصارف زکات:
فقرا، مساکین، حوزه‌های علمیه، بدهکاران و مسافرین.

❌ مصرف زکات جایز نیست برای: پدر، مادر، فرزندان، زن و شوهر، سرمایه‌دار، کافر، بنی هاشم و ساخت مسجد.";

            // The gram weights in this text are the same ones hard-coded in Calculate_Click, so a
            // change to one needs a matching change to the other.
            TxtZakatInfo.Text = info;
        }
    }
}
