/*
 * Response validation that sets its id and validation settings in the constructor and rejects
 * every response. ValidateResponse returns a result marked not valid with null data for any input
 * and any command group.
 */
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.RADAVReceiver;

namespace Crestron.RAD.Drivers.AVReceivers {
    internal class DelimiterValidator : ResponseValidation {
        public DelimiterValidator(byte id, DataValidation dataValidation)
            : base(id, dataValidation) {
            Id = id;
            DataValidation = dataValidation;
        }

        /// <summary>
        /// Validate response
        /// </summary>
        /// <param name="response"></param>
        /// <param name="commandGroup"></param>
        /// <returns></returns>
        public override ValidatedRxData ValidateResponse(string response, CommonCommandGroupType commandGroup) {

            return new ValidatedRxData(false, null);
        }
    }
}
