/*
 * A pipeline stage that parses SResult into IResult, as hexadecimal or decimal according to the
 * command's return type, using invariant culture. The data is passed on only when parsing
 * succeeds. For any other return type, or for text that cannot be parsed, the chain stops here and
 * later stages never see the response.
 */
using Raylib.Multidrop.components;
using Raylib.Multidrop.model;
using System.Globalization;

namespace Raylib.Multidrop.engine.ResponsePipeline
{
    class IntegerParseElement : ChainOfResponsibility<ResponsePipelineData>
    {
        static CultureInfo ci = CultureInfo.InvariantCulture.Clone() as CultureInfo;
        CommandDeclaration cmd;

        public IntegerParseElement(CommandDeclaration cmd) : base()
        {
            this.cmd = cmd;
        }

        public override void HandleRequest(ResponsePipelineData requestData)
        {
            if(cmd.ascii_cmd.return_type == type_list.hex) 
            {
                // HexNumber accepts no "0x" prefix or sign: "1F" gives 31, "FFFFFFFF" gives -1,
                // and "0x1F" fails.
                if(int.TryParse(requestData.SResult, NumberStyles.HexNumber, ci, out requestData.IResult))
                {
                    base.HandleRequest(requestData);
                }
            }
            else if(cmd.ascii_cmd.return_type == type_list.integer)
            {
                // Integer style allows surrounding whitespace and a leading sign, so " -12" gives
                // -12; a decimal point fails.
                if (int.TryParse(requestData.SResult, NumberStyles.Integer, ci, out requestData.IResult))
                {
                    base.HandleRequest(requestData);
                }
            }
        }

    }
}
