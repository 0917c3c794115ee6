// Starts the app on the phone stand-in (Phone.cs) and reads one action a line from standard input:
// tap TEXT, type TEXT, enter, switch, scan TEXT, back, up (the navigation bar's back arrow). After
// each, once the app has gone quiet, it prints the screen.
using var phone = new Phone.Phone();
phone.WaitQuiet();
Console.Write(phone.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    var space = line.IndexOf(' ');
    var text = space < 0 ? "" : line.Substring(space + 1);
    try
    {
        switch (space < 0 ? line : line.Substring(0, space))
        {
            case "tap": phone.Tap(text); break;
            case "type": phone.Type(text); break;
            case "enter": phone.Enter(); break;
            case "switch": phone.Switch(); break;
            case "scan": phone.Scan(text); break;
            case "back": phone.Back(); break;
            case "up": phone.Up(); break;
            default: throw new InvalidOperationException("unknown action: " + line);
        }
    }
    catch (InvalidOperationException e)
    {
        Console.WriteLine(e.Message);
    }
    phone.WaitQuiet();
    Console.Write(phone.Screen());
}
