using System;

namespace WelmeRa
{
   /// <summary>
   ///     Definition of date default language built-in object
   /// </summary>
   public class SilBuiltInDateObject : SilBuiltInBase
   {
      /// <summary>
      ///     Value of this date object
      /// </summary>
      private MemoryObjectMorph _object = 
         new MemoryObjectMorph(DateTime.MinValue, SpecialLanguageValues.specialValueInvalid);

      /// <summary>
      ///		1970 start date in UTC timezone; local times are converted to meet it
      /// </summary>
      private DateTime _base1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

      /// <summary>
      ///     Constructor
      /// </summary>
      /// <param name="id">Task id</param>
      /// <param name="runtime">Pointer to runtime structure</param>
      public SilBuiltInDateObject(int id, SilRuntimeBase runtime)
         : base(id, runtime)
      {
         // The value starts at DateTime.MinValue until SetObjectValue or a setter stores a date.
         // Stored values are local time or kind Unspecified, which ToUniversalTime and
         // DateTimeOffset treat as local.
         _objectType = TokenType.type_date_object;
         int randomNumber = _runtime.RandomNumbers.Next();
         _registeredKey = string.Format("date_object_{0}", randomNumber);
      }

      /// <summary>
      ///     Built-in function executor
      /// </summary>
      /// <param name="funcType">Built-in function type</param>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="res">Result</param>
      /// <param name="sym">Symbol</param>
      /// <returns>true if successful</returns>
      public override bool Execute(BuiltInFunctionType funcType, int nArgs, SilSymbol res, SilSymbol sym)
      {
         // Function types not listed fall through and still return true, with pRes untouched.
         switch (funcType)
         {
            case BuiltInFunctionType.dateGetDate:
                GetDate(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetDay:
                GetDay(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetFullYear:
                GetFullYear(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetHours:
                GetHours(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetMilliseconds:
                GetMilliseconds(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetMinutes:
                GetMinutes(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetMonth:
                GetMonth(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetSeconds:
                GetSeconds(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetTime:
                GetTime(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetTimezoneOffset:
                GetTimezoneOffset(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetUTCDate:
                GetUTCDate(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetUTCDay:
                GetUTCDay(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetUTCFullYear:
                GetUTCFullYear(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetUTCHours:
                GetUTCHours(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetUTCMilliseconds:
                GetUTCMilliseconds(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetUTCMinutes:
                GetUTCMinutes(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetUTCMonth:
                GetUTCMonth(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetUTCSeconds:
                GetUTCSeconds(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateGetYear:
                GetYear(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateParse:
                Parse(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetDate:
                SetDate(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetFullYear:
                SetFullYear(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetHours:
                SetHours(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetMilliseconds:
                SetMilliseconds(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetMinutes:
                SetMinutes(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetMonth:
                SetMonth(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetSeconds:
                SetSeconds(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetTime:
                SetTime(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetUTCDate:
                SetUTCDate(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetUTCFullYear:
                SetUTCFullYear(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetUTCHours:
                SetUTCHours(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetUTCMilliseconds:
                SetUTCMilliseconds(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetUTCMinutes:
                SetUTCMinutes(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetUTCMonth:
                SetUTCMonth(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetUTCSeconds:
                SetUTCSeconds(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateSetYear:
                SetYear(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateToDateString:
                ToDateString(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateToGMTString:
                ToGMTString(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateToISOString:
                ToISOString(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateToJSON:
                ToJSON(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateToLocaleDateString:
                ToLocaleDateString(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateToLocaleTimeString:
                ToLocaleTimeString(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateToLocaleString:
                ToLocaleString(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateToString:
                ToString(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateToTimeString:
                ToTimeString(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateToUTCString:
                ToUTCString(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateUTC:
                UTC(nArgs, res, sym);
                break;

            case BuiltInFunctionType.dateValueOf:
                ValueOf(nArgs, res, sym);
                break;
         }

         return true;
      }

      /// <summary>
      ///     Set object value
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public override void SetObjectValue(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         switch (nArgs)
         {
            case 0:
               // With no arguments the value is the current local time.
               _object.Value(DateTime.Now, SpecialLanguageValues.specialValueInvalid);
               break;

            case 1:
               // With one argument, a string is parsed with the current culture, and unreadable
               // text gives MinValue without the invalid-date flag. A con or double is
               // milliseconds since the 1970 base in UTC, stored as local time, so 86400000 is one
               // day after the base. Other types leave the value as it was.
               SilSymbol sym = _getArgument(nArgs--);
               if (sym.ValueObject != null)
               {
                  switch (sym.ValueObject.MorphType)
                  {
                     case SymbolDataType.sym_dattyp_str:
                        string value = sym.ValueObject.GetString(true);
                        if (DateTime.TryParse(value, out var date) == false)
                        {
                           date = DateTime.MinValue;
                        }
                        _object.Value(date, SpecialLanguageValues.specialValueInvalid);
                        break;

                     case SymbolDataType.sym_dattyp_con:
                     case SymbolDataType.sym_dattyp_double:
                        long num = sym.ValueObject.GetBignumber();
                        DateTime dt = _base1970.AddMilliseconds(num).ToLocalTime();
                        _object.Value(dt, SpecialLanguageValues.specialValueInvalid);
                        break;
                  }
               }
               else
               {
                  // A null value object also gives MinValue.
                  _object.Value(DateTime.MinValue, SpecialLanguageValues.specialValueInvalid);
               }
               break;

            // Two or more arguments fill year, month, day, hours, minutes, seconds and
            // milliseconds in order. This path assigns no result.
            default:
               // To year, UTC false
               _setDateTime(nArgs, pRes, pSym, 0, 6, false, false);
               break;

         }
      }

      /// <summary>
      ///     Get string value 
      /// </summary>
      /// <returns>String value</returns>
      public override string GetString()
      {
         return _object.GetString(true);
      }

      /// <summary>
      ///     Get full date/time
      /// </summary>
      /// <returns></returns>
      public DateTime GetDate()
      {
         return _object.GetDate();
      }

      /// <summary>
      ///     Get date in local time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetDate(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();

         if (pRes.ValueObject == null)
         {
            // Day of the month, 1 to 31.
            pRes.ValueObject = new MemoryObjectMorph(dt.Day,SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(dt.Day, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get date weekday
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetDay(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         // Sunday is 0, through Saturday as 6.
         int val = (int)dt.DayOfWeek;

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(val, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(val, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get year in local time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetFullYear(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(dt.Year, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(dt.Year, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get hours in local time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetHours(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(dt.Hour, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(dt.Hour, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get milliseconds in local time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetMilliseconds(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(dt.Millisecond, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(dt.Millisecond, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get minutes in local time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetMinutes(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(dt.Minute, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(dt.Minute, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get month in local time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetMonth(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         // Months are zero-based here: January is 0 and December is 11.
         int val = dt.Month - 1;

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(val, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(val, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get seconds in local time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetSeconds(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(dt.Second, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(dt.Second, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get time difference in milliseconds since 1 January 1970
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetTime(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // Milliseconds since the 1970 base in UTC, whatever the local zone.
         _calculateMilliseconds(_object.GetDate(), pRes);
      }

      /// <summary>
      ///     Get timezone offset
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetTimezoneOffset(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         // The offset is the one in force on that date, so daylight saving is counted. A date at
         // UTC+2 gives -120.
         DateTimeOffset dt1 = new DateTimeOffset(dt);
         int offs = -(int)dt1.Offset.TotalMinutes;     // as in JavaScript: UTC minus local time

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(offs, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(offs, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get day in UTC time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetUTCDate(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         // ToUniversalTime treats Unspecified as local, so the UTC getters shift by the local
         // offset. Near midnight they can report a different day than GetDate.
         DateTime utc = dt.ToUniversalTime();
         int day = utc.Day;

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(day, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(day, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get week day in UTC time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetUTCDay(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         DateTime utc = dt.ToUniversalTime();
         int day = (int)utc.DayOfWeek;

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(day, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(day, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get year in UTC time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetUTCFullYear(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         DateTime utc = dt.ToUniversalTime();
         int year = utc.Year;

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(year, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(year, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get hours in UTC time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetUTCHours(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         DateTime utc = dt.ToUniversalTime();
         int hours = utc.Hour;

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(hours, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(hours, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get milliseconds in UTC time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetUTCMilliseconds(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         DateTime utc = dt.ToUniversalTime();
         int milliseconds = utc.Millisecond;

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(milliseconds, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(milliseconds, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get minutes in UTC time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetUTCMinutes(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         DateTime utc = dt.ToUniversalTime();
         int minute = utc.Minute;

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(minute, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(minute, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get month in UTC time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetUTCMonth(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         DateTime utc = dt.ToUniversalTime();
         int month = utc.Month - 1;

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(month, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(month, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get seconds in UTC time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetUTCSeconds(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         DateTime utc = dt.ToUniversalTime();
         int seconds = utc.Second;

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(seconds, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(seconds, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Get year
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void GetYear(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // Returns the full year, like GetFullYear, with nothing subtracted.
         DateTime dt = _object.GetDate();

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(dt.Year, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(dt.Year, SpecialLanguageValues.specialValueInvalid);
         }
      }

      /// <summary>
      ///     Parse date in string
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void Parse(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // This object's own value is reset to MinValue whatever the input; the parsed date goes
         // only to pRes.
         _object = new MemoryObjectMorph(DateTime.MinValue, SpecialLanguageValues.specialValueInvalid);
         string dateString = _getStringArgument(nArgs--);
         SpecialLanguageValues spe = SpecialLanguageValues.specialValueInvalid;

         // Unreadable text gives MinValue flagged specialInvalidDate. The result is a date, not
         // milliseconds.
         if (DateTime.TryParse(dateString, out var date) == false)
         {
            spe = SpecialLanguageValues.specialInvalidDate;
            date = DateTime.MinValue;
         }

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(date,spe);
         }
         else
         {
            pRes.ValueObject.Value(date, spe);
         }
      }

      /// <summary>
      ///     Set date portion of date
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetDate(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // Only the day is read. Argument positions are listed in _setDateTime.
         _setDateTime(nArgs, pRes, pSym, 2, 2);
      }

      /// <summary>
      ///     Set year
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetFullYear(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // Year, then optional month and day.
         _setDateTime(nArgs, pRes, pSym, 0, 2);
      }

      /// <summary>
      ///     Set hours 
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetHours(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // Hours, then optional minutes, seconds and milliseconds.
         _setDateTime(nArgs, pRes, pSym, 3, 6);
      }

      /// <summary>
      ///     Set milliseconds
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetMilliseconds(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         _setDateTime(nArgs, pRes, pSym, 6, 6);
      }

      /// <summary>
      ///     Set minutes
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetMinutes(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         _setDateTime(nArgs, pRes, pSym, 4, 6);
      }

      /// <summary>
      ///     Set month
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetMonth(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // Month, then an optional day.
         _setDateTime(nArgs, pRes, pSym, 1, 2);
      }

      /// <summary>
      ///     Set seconds
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetSeconds(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         _setDateTime(nArgs, pRes, pSym, 5, 6);
      }

      /// <summary>
      ///     Set time
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetTime(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime DateTime = _object.GetDate();
         bool invalid = false;
         // An invalid argument keeps the old date, flags it specialInvalidDate and still returns
         // its milliseconds.
         long num = _getLongArgument(nArgs--, ref invalid);
         SpecialLanguageValues spe = SpecialLanguageValues.specialValueInvalid;

         if (invalid)
         {
            spe = SpecialLanguageValues.specialInvalidDate;
         }
         else
         {
            // The base is already UTC, so this conversion leaves it unchanged. An argument of 0
            // gives the base itself, stored as local time.
            DateTime b = _base1970.ToUniversalTime();
            DateTime = b.AddMilliseconds(num).ToLocalTime();
         }

         _object.Value(DateTime, spe);
         // The result is milliseconds since the base, as in GetTime.
         _calculateMilliseconds(DateTime, pRes);;
      }

      /// <summary>
      ///     Set UTC date portion of date
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetUTCDate(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // The arguments are UTC parts; the stored value is converted back to local time.
         _setDateTime(nArgs, pRes, pSym, 2, 2, true, true);
      }

      /// <summary>
      ///     Set UTC year
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetUTCFullYear(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         _setDateTime(nArgs, pRes, pSym, 0, 2, true, true);
      }

      /// <summary>
      ///     Set UTC hours 
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetUTCHours(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         _setDateTime(nArgs, pRes, pSym, 3, 6, true, true);
      }

      /// <summary>
      ///     Set UTC milliseconds
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetUTCMilliseconds(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         _setDateTime(nArgs, pRes, pSym, 6, 6, true, true);
      }

      /// <summary>
      ///     Set UTC minutes
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetUTCMinutes(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         _setDateTime(nArgs, pRes, pSym, 4, 6, true, true);
      }

      /// <summary>
      ///     Set month
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetUTCMonth(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
          _setDateTime(nArgs, pRes, pSym, 1, 2, true, true);
      }

      /// <summary>
      ///     Set UTC seconds
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetUTCSeconds(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         _setDateTime(nArgs, pRes, pSym, 5, 6, true, true);
      }

      /// <summary>
      ///     Set year
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void SetYear(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // Same as SetFullYear. A two-digit year is taken literally, so 99 is the year 99.
         SetFullYear(nArgs, pRes, pSym);
      }

      /// <summary>
      ///     Get date as a string
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void ToDateString(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         // Day and month names come from the current culture, and the day is not zero-padded.
         string str = dt.ToString("ddd MMM d yyyy");

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(str);
         }
         else
         {
            pRes.ValueObject.Value(str);
         }
      }
     
      /// <summary>
      ///     Convert to UTC string
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void ToGMTString(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // Same output as ToUTCString.
         ToUTCString(nArgs, pRes, pSym);
      }

      /// <summary>
      ///     Convert to ISO string
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void ToISOString(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate().ToUniversalTime();
         // Seconds precision only; milliseconds are dropped. T and Z are literal, and ':' is the
         // culture's time separator.
         string str = dt.ToString("yyyy-MM-ddTHH:mm:ssZ");

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(str);
         }
         else
         {
            pRes.ValueObject.Value(str);
         }
      }

      /// <summary>
      ///     Convert to JSON
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void ToJSON(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // Same output as ToISOString.
         ToISOString(nArgs, pRes, pSym);
      }

      /// <summary>
      ///     Convert to locale date string
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void ToLocaleDateString(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         var dt1 = new DateTimeOffset(dt);
         var zone = TimeZone.CurrentTimeZone;
         var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
         // "d" is the current thread culture's short date pattern.
         string str = string.Format("{0}",dt.ToString("d", currentCulture));

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(str);
         }
         else
         {
            pRes.ValueObject.Value(str);
         }
      }

      /// <summary>
      ///     Convert to locale time string
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void ToLocaleTimeString(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         var dt1 = new DateTimeOffset(dt);
         var zone = TimeZone.CurrentTimeZone;
         var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
         // "T" is the current thread culture's long time pattern.
         string str = string.Format("{0}", dt.ToString("T", currentCulture));

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(str);
         }
         else
         {
            pRes.ValueObject.Value(str);
         }
      }

      /// <summary>
      ///     Convert to locale string
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void ToLocaleString(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         var dt1 = new DateTimeOffset(dt);
         var zone = TimeZone.CurrentTimeZone;
         var currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
         string str = string.Format("{0}, {1}", dt.ToString("d",currentCulture), dt.ToString("T", currentCulture));

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(str);
         }
         else
         {
            pRes.ValueObject.Value(str);
         }
      }

      /// <summary>
      ///     Get date as a string
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void ToString(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         DateTimeOffset dt1 = new DateTimeOffset(dt);
         TimeZone zone = TimeZone.CurrentTimeZone;
         // Offset hours and minutes are padded separately with no plus sign, so UTC+2 gives
         // GMT0200. The name is the machine zone's standard name.
         string str = string.Format("{0} GMT{1:00}{2:00} ({3})",
            dt.ToString("ddd MMM d yyyy HH:mm:ss"),
            dt1.Offset.Hours,
            dt1.Offset.Minutes,
            zone.StandardName
            );

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(str);
         }
         else
         {
            pRes.ValueObject.Value(str);
         }
      }

      /// <summary>
      ///     Convert to time string
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void ToTimeString(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate();
         DateTimeOffset dt1 = new DateTimeOffset(dt);
         TimeZone zone = TimeZone.CurrentTimeZone;
         string str = string.Format("{0} GMT{1:00}{2:00} ({3})",
            dt.ToString("HH:mm:ss"),
            dt1.Offset.Hours,
            dt1.Offset.Minutes,
            zone.StandardName
            );

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(str);
         }
         else
         {
            pRes.ValueObject.Value(str);
         }
      }

      /// <summary>
      ///     Convert to UTC string
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void ToUTCString(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         DateTime dt = _object.GetDate().ToUniversalTime();
         // The date is converted to UTC first. Names come from the current culture, and the day is
         // not zero-padded.
         string str = dt.ToString("ddd, d MMM yyyy HH:mm:ss") + " GMT";

         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(str);
         }
         else
         {
            pRes.ValueObject.Value(str);
         }
      }

      /// <summary>
      ///     UTC
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void UTC(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // Parts not passed come from the 1970 base: month 0, day 1 and time 00:00:00.000 UTC. The
         // object's value is replaced, and the result is milliseconds.
         _object = new MemoryObjectMorph(_base1970, SpecialLanguageValues.specialValueInvalid);
         _setDateTime(nArgs, pRes, pSym, 0, 6, true, true);
      }

      /// <summary>
      ///     Value of...
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      public void ValueOf(int nArgs, SilSymbol pRes, SilSymbol pSym)
      {
         // Milliseconds since the base, as in GetTime.
         GetTime(nArgs, pRes, pSym);
      }

      /// <summary>
      ///     The documentationm isn't clear but it appears this gets ticks
      /// </summary>
      /// <returns></returns>
      public double GetDouble()
      {
         // Ticks count 100 ns units from year 1, not milliseconds since 1970; one millisecond is
         // 10000 ticks.
         return (double)_object.GetDate().Ticks;
      }
    
      /// <summary>
      ///     Convert to string
      /// </summary>
      /// <returns></returns>
      public string Convert()
      {
         return _object.ToString();
      }

      /// <summary>
      ///     Compare with another date object
      /// </summary>
      /// <param name="pObj">Date object</param>
      /// <returns></returns>
      public bool IsEqual(MemoryObjectMorph pObj)
      {
         // DateTime comparison uses Ticks only and ignores Kind, so a UTC value and a local value
         // with equal clock readings compare equal.
         if (_object.GetDate() == pObj.GetDate())
         {
            return true;
         }

         return false;
      }

      /// <summary>
      ///     Compare with another date object
      /// </summary>
      /// <param name="pObj">Date object</param>
      /// <returns></returns>
      public bool IsGreaterThanOrEqual(MemoryObjectMorph pObj)
      {
         if (_object.GetDate() >= pObj.GetDate())
         {
            return true;
         }

         return false;
      }

      /// <summary>
      ///     Compare with another date object
      /// </summary>
      /// <param name="pObj">Date object</param>
      /// <returns></returns>
      public bool IsLessThanOrEqual(MemoryObjectMorph pObj)
      {
         if (_object.GetDate() <= pObj.GetDate())
         {
            return true;
         }

         return false;
      }

      /// <summary>
      ///     Greater than
      /// </summary>
      /// <param name="pObj">Date object</param>
      /// <returns>True or false</returns>
      public bool IsGreaterThan(MemoryObjectMorph pObj)
      {
         if (_object.GetDate() > pObj.GetDate())
         {
            return true;
         }

         return false;
      }

      /// <summary>
      ///     Less than
      /// </summary>
      /// <param name="pObj">Date object</param>
      /// <returns>True or false</returns>
      public bool IsLessThan(MemoryObjectMorph pObj)
      {
         if (_object.GetDate() < pObj.GetDate())
         {
            return true;
         }

         return false;
      }

      /// <summary>
      ///     Adds days to the date
      /// </summary>
      /// <param name="pObj">Date object</param>
      /// <param name="pRes">Result object</param>
      /// <returns></returns>
      public bool Add(MemoryObjectMorph pObj, MemoryObjectMorph pRes)
      {
         // pObj counts whole days. This object's value is unchanged, and the sum goes to pRes.
         pRes.Value(_object.GetDate().AddDays(pObj.GetInteger()), SpecialLanguageValues.specialValueInvalid);
         return true;
      }

      /// <summary>
      ///     Subtracts days from date
      /// </summary>
      /// <param name="pObj">Date object</param>
      /// <param name="pRes">Result object</param>
      /// <returns></returns>
      public bool Subtract(MemoryObjectMorph pObj, MemoryObjectMorph pRes)
      {
         // The days are negated and added, so a negative pObj moves the date forward.
         pRes.Value(_object.GetDate().AddDays(pObj.GetInteger() * -1), SpecialLanguageValues.specialValueInvalid);
         return true;
      }

      /// <summary>
      ///     Set individual values in date
      /// </summary>
      /// <param name="nArgs">Number of arguments</param>
      /// <param name="pRes">Result</param>
      /// <param name="pSym">Symbol</param>
      /// <param name="start">Start position in list of args</param>
      /// <param name="end">End position in list of args</param>
      /// <param name="assignResult">True if to assign result to argument, false to do nothing</param>
      /// <param name="utc">true if UTC, false if not</param>
      private void _setDateTime(int nArgs, SilSymbol pRes, SilSymbol pSym, 
         int start,int end,bool assignResult = true,bool utc = false)
      {
         // utc: the arguments are parts of the UTC time
         var dt = utc ? _object.GetDate().ToUniversalTime() : _object.GetDate();
         // Positions 0 to 6 are year, month, day, hours, minutes, seconds and milliseconds.
         // Arguments fill positions start to end in order and stop when they run out; unfilled
         // positions keep their current values.
         bool invalid = false;
         int year = dt.Year;
         int month = dt.Month - 1;
         int day = 1;                     // the day is added last, so a month or year change keeps no day out of range
         int hour = dt.Hour;
         int minutes = dt.Minute;
         int seconds = dt.Second;
         int milli = dt.Millisecond;
         int yearChange = 0;
         int monthChange = 0;
         // The current day is kept as an offset from day 1, so day 31 gives 30. After SetMonth to
         // April, this adds 30 days to April 1 and lands on May 1.
         int dayChange = dt.Day - 1;
         int hourChange = 0;
         int minuteChange = 0;
         int secondChange = 0;
         SpecialLanguageValues spe = SpecialLanguageValues.specialValueInvalid;

         // Get each argument and change the date
         for (int iCounter = start; iCounter <= end && nArgs > 0; ++iCounter)
         {
            // The first bad argument stops the loop and flags specialInvalidDate. Positions
            // already read still apply.
            int num = _getIntArgument(nArgs--, ref invalid);
            if(invalid)
            {
               spe = SpecialLanguageValues.specialInvalidDate;
               break;
            }

            switch (iCounter)
            {
               // Year
               case 0:
                  // A negative year is an offset: -1 moves one year back. A non-negative year is
                  // absolute and must be 1 to 9999, or the DateTime constructor throws.
                  if(num < 0)
                  {
                     yearChange = num;
                  }
                  else
                  {
                     year = num;
                  }
                  break;

               // Month
               case 1:
                  // Out-of-range months clamp and carry the excess. 13 is December plus 2 months,
                  // which is February of the next year. -1 is January minus 1 month, which is
                  // December of the year before.
                  month = num;
                  if(month < 0)
                  {
                     monthChange = month;
                     month = 0;
                  }
                  else if(month > 11)
                  {
                     monthChange = month - 11;
                     month = 11;
                  }
                  break;

               // Day
               case 2:
                  day = 1;                // days past the month's end carry over
                  // Day 0 gives dayChange -1, the last day of the month before. Day 32 in a 31-day
                  // month carries into the next month.
                  dayChange = num - 1;
                  break;

               // Hour
               case 3:
                  // Hours carry like months. 25 is 23:00 plus 2 hours, which is 01:00 the next
                  // day. -1 is 23:00 the day before.
                  hour = num;
                  if (hour < 0)
                  {
                     hourChange = hour;
                     hour = 0;
                  }
                  else if (hour > 23)
                  {
                     hourChange = hour - 23;
                     hour = 23;
                  }
                  break;

               // Minute
               case 4:
                  // 60 minutes is 59 plus 1, giving minute 0 of the next hour. Seconds carry the
                  // same way.
                  minutes = num;
                  if (minutes < 0)
                  {
                     minuteChange = minutes;
                     minutes = 0;
                  }
                  else if (minutes > 59)
                  {
                     minuteChange = minutes - 59;
                     minutes = 59;
                  }
                  break;

               // Seconds
               case 5:
                  seconds = num;
                  if (seconds < 0)
                  {
                     secondChange = seconds;
                     seconds = 0;
                  }
                  else if (seconds > 59)
                  {
                     secondChange = seconds - 59;
                     seconds = 59;
                  }
                  break;

               // Milliseconds
               case 6:
                  // Milliseconds clamp to 0 to 999 with no carry, so 1500 gives 999.
                  milli = num;
                  if (milli < 0)
                  {
                     milli = 0;
                  }
                  else if (milli > 999)
                  {
                     milli = 999;
                  }
                  break;
            }
         }

         // New date
         dt = new DateTime(year, month + 1, day, hour, minutes, seconds, milli);

         // The day is still 1 here, so AddYears and AddMonths never clip a day to a month's end.
         // Offsets then apply from the largest unit down.
         if (yearChange != 0)
         {
            dt = dt.AddYears(yearChange);
         }

         if (monthChange != 0)
         {
            dt = dt.AddMonths(monthChange);
         }

         if (dayChange != 0)
         {
            dt = dt.AddDays(dayChange);
         }

         if (hourChange != 0)
         {
            dt = dt.AddHours(hourChange);
         }

         if (minuteChange != 0)
         {
            dt = dt.AddMinutes(minuteChange);
         }

         if (secondChange != 0)
         {
            dt = dt.AddSeconds(secondChange);
         }

         if (utc)
         {
            // The new value has kind Unspecified. Marking it UTC makes ToLocalTime shift it, so
            // the stored value is local time.
            dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc).ToLocalTime();
         }

         // The invalid flag is stored with the date built from the values read before the bad
         // argument.
         _object.Value(dt, spe);

         // Only the constructor path in SetObjectValue passes false; every setter returns the new
         // milliseconds.
         if (assignResult)
         {
            _calculateMilliseconds(dt, pRes);
         }
      }

      /// <summary>
      ///     Calculate the time in milliseconds between the 1970 base date and this date
      /// </summary>
      /// <param name="dt">Date/time</param>
      /// <param name="pRes">Result</param>
      private void _calculateMilliseconds(DateTime dt,SilSymbol pRes)
      {
         // Local time is converted to UTC before subtracting, so the count does not depend on the
         // zone. A value one second after the base gives 1000.
         double ticks = (dt.ToUniversalTime() - _base1970).TotalMilliseconds;

         // Change value for sil
         if (pRes.ValueObject == null)
         {
            pRes.ValueObject = new MemoryObjectMorph(ticks, SpecialLanguageValues.specialValueInvalid);
         }
         else
         {
            pRes.ValueObject.Value(ticks, SpecialLanguageValues.specialValueInvalid);
         }
      }
   }
}
