/*
 * Wizard stage holding input and output DataUnits and string lists of selected input and output
 * features.
 */
using System.Collections.Generic;
using Jaltavan.Data;

namespace Jaltavan.Core
{
    public interface DuWizardStage{
		DataUnit InData { get; set; }
		DataUnit OutData { get; set; }
		List<string> SelectedInputFeatures { get; }
		List<string> SelectedOutputFeatures { get; }		
	}
}
