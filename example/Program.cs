/*
 * Runs one card session through each wrapper in turn and prints every call's name and result with
 * Step. The first wrapper takes port and baud as rf_init_com arguments and uses nested enums. The
 * second reads PortNo and Baud from properties and uses namespace-level enums, and here the caller
 * stores the open state in IsOpen.
 */
using System;
using MF_800U;
using Rfid = RFID_MF_800U.MF_800U;
using Mf = MF_800U.MF_800U;

// One card session through each wrapper class: open the port, find and select the card, write and
// read block 4 and keep a value in block 5 of sector 1, then halt the card and close the port.
const string Key = "FFFFFFFFFFFF";
const string Data = "00112233445566778899AABBCCDDEEFF";
// Both sessions share this variable: rf_anticoll fills it by ref and rf_select sends it back, so
// the second session overwrites the first serial.
string serial = "";

Console.WriteLine("RFID_MF_800U.MF_800U");
var rfid = new Rfid();
Step("lib_ver", rfid.lib_ver());
Step("rf_init_com", rfid.rf_init_com(1, Rfid.Baud.baud_115200));
Step("rf_get_model", rfid.rf_get_model());
Step("rf_light green", rfid.rf_light(Rfid.LightColor.green));
rfid.rf_beep(10);
Console.WriteLine("  rf_beep 10");
Step("rf_request", rfid.rf_request(Rfid.RequestMode.All_Mode));
// C# evaluates left to right, so rf_anticoll runs before serial is read for printing.
Step("rf_anticoll", rfid.rf_anticoll(ref serial) + " " + serial);
Step("rf_select", rfid.rf_select(serial));
Step("rf_M1_authentication2 sector 1 key A", rfid.rf_M1_authentication2(Rfid.KeyModel.Model_keyA, 1, Key));
Step("rf_M1_write 4", rfid.rf_M1_write(4, Data));
Step("rf_M1_read 4", rfid.rf_M1_read(4));
Step("rf_M1_initval 5 100", rfid.rf_M1_initval(5, 100));
Step("rf_M1_increment 5 25", rfid.rf_M1_increment(5, 25));
// If all three value calls succeed, block 5 holds 100 + 25 - 5 = 120.
Step("rf_M1_decrement 5 5", rfid.rf_M1_decrement(5, 5));
Step("rf_M1_readval 5", rfid.rf_M1_readval(5));
Step("rf_halt", rfid.rf_halt());
Step("rf_closePort", rfid.rf_closePort());

Console.WriteLine("MF_800U.MF_800U");
var mf = new Mf { PortNo = 1, Baud = Baud.baud_115200 };
Step("lib_ver", mf.lib_ver());
mf.IsOpen = mf.rf_init_com();
Step("rf_init_com", mf.IsOpen);
Step("rf_get_model", mf.rf_get_model());
Step("rf_light green", mf.rf_light(LightColor.green));
mf.rf_beep(10);
Console.WriteLine("  rf_beep 10");
Step("rf_request", mf.rf_request(RequestMode.All_Mode));
Step("rf_anticoll", mf.rf_anticoll(ref serial) + " " + serial);
Step("rf_select", mf.rf_select(serial));
Step("rf_M1_authentication2 sector 1 key A", mf.rf_M1_authentication2(KeyModel.Model_keyA, 1, Key));
Step("rf_M1_write 4", mf.rf_M1_write(4, Data));
Step("rf_M1_read 4", mf.rf_M1_read(4));
Step("rf_M1_initval 5 100", mf.rf_M1_initval(5, 100));
Step("rf_M1_increment 5 25", mf.rf_M1_increment(5, 25));
Step("rf_M1_decrement 5 5", mf.rf_M1_decrement(5, 5));
Step("rf_M1_readval 5", mf.rf_M1_readval(5));
Step("rf_halt", mf.rf_halt());
bool closed = mf.rf_closePort();
// IsOpen is the negation of the close result, so a failed close leaves it true.
mf.IsOpen = !closed;
Step("rf_closePort", closed);

// Takes object, so bools, strings and numbers all print through interpolation.
static void Step(string name, object result) => Console.WriteLine($"  {name}: {result}");
