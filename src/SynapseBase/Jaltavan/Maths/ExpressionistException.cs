/*
 * Declares an exception type derived from ApplicationException that adds no state of its own and
 * only forwards an optional message and inner exception to its base.
 */
using System;
namespace Jaltavan.Maths{
  /// <summary>The exception class for the ExpressionistException</summary>
  public class ExpressionistException: ApplicationException{
    public ExpressionistException(): base(){}
    public ExpressionistException(string message): base(message){}
    public ExpressionistException(string message, Exception innerException): base(message, innerException){}
  }
}
