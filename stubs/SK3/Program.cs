// Stand-in for the SK3 compressor controller, started on one end of a serial line:
//   SK3 <port> [modbus address, default 1] [baud rate, default 9600]
// A line "register=value" on standard input sets a register, e.g. 114=4096 raises S1's alarm,
// 112=80 sets the pressure to 8.0 bar.
using System;
using SK3;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: SK3 <port> [modbus address] [baud rate]");
    return 2;
}
byte address = args.Length > 1 ? byte.Parse(args[1]) : (byte)1;
int baudrate = args.Length > 2 ? int.Parse(args[2]) : 9600;
SlaveSK3 slave = new SlaveSK3(args[0], address, baudrate);
slave.Start();
Console.WriteLine($"SK3 stand-in on {args[0]}, address {address}, {baudrate} baud");

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] parts = line.Split('=');
    if (parts.Length == 2 && int.TryParse(parts[0], out int register) && ushort.TryParse(parts[1], out ushort value)
        && SlaveSK3.IsRegister(register))
    {
        slave.SetRegister(register, value);
        Console.WriteLine($"{register} = {value}");
    }
    else
    {
        Console.WriteLine("expected register=value, with a register in 0-35, 100-114 or 200-239");
    }
}
// Without standard input the stand-in serves until it is ended.
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
return 0;
