/*
 * Carries both the outer WebSocket envelope (Type, Data) and the inner print request (Url,
 * Printer).
 */
using System;

namespace JalvoZa
{
    public class RequestDto
    {
        public string Type { get; set; }
        public string Data { get; set; }
        public string Url { get; set; }
        public string Printer { get; set; }
    }
}
