// Stand-in for the phone (a host program, not rebuilt): starts the app headless, then reads one
// command a line and prints the screen after each.
using Host;

var phone = new Phone();
phone.Start();
Console.Write(phone.Screen());
while (Console.ReadLine()?.Trim() is { } line && line != "quit")
{
    if (line.Length == 0) continue;
    var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    string rest = line.Substring(words[0].Length).Trim();
    bool done = words[0] switch
    {
        "wait" when double.TryParse(rest, out var seconds) => Wait(seconds),
        "tap" => phone.Tap(rest),
        "pick" when int.TryParse(rest, out var n) => phone.Pick(n),
        "type" when words.Length == 3 && int.TryParse(words[1], out var n) => phone.Type(n, words[2]),
        "ok" => phone.Answer(),
        _ => false,
    };
    if (!done) Console.WriteLine($"nothing on the screen for: {line}");
    Console.Write(phone.Screen());
}

bool Wait(double seconds)
{
    phone.RunFor(seconds);
    return true;
}
