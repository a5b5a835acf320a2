// Starts the app on the text-mode device stand-in, which reads commands from standard input, one a
// line, and prints the screen after each: tap ID, menu ID, nav ID, seek ID N, type ID TEXT,
// item ID N, dialog positive|negative|neutral, back.
new AndroidDevice.Device(typeof(Quavivel.PasswordGenerator.MyApplication).Assembly).Run(System.Console.In, System.Console.Out);
