using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
    public partial class ResultatKorreksjonsService : AbstractService
    {
        #region Daily Result Management

        #endregion

        #region DataLayer

        #endregion

        #region ResultCorrection Management

        #endregion        
            #region Validation & Queries
            #endregion
    
    

            #region Activity Allocation Locking
    
            #endregion    
            #region Database Operations
    
            
            #endregion    
            #region Daily Result Retrieval
        
        #endregion

    }
}
