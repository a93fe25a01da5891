namespace Calmeria.Cargo.DataCollection
{
    /// <summary>
    /// Handlers for data, registration and response events raised during terminal communication.
    /// </summary>
    public delegate void BCommDataEventHandler(object sender, BCommDataEventArgs e);
    public delegate void BCommRegistrationEventHandler(object sender, BCommRegistrationEventArgs e);
    public delegate void BcommHelperResponseEventHandler(object sender, BcommHelperResponseEventArgs e);

    /// <summary>
    /// Fill state of a terminal's buffer memory; the explicit values run from empty (0) to full
    /// (2).
    /// </summary>
    public enum BufferMemoryStatusEnum
    {
        BufferEmpty = 0,
        BufferNotEmpty = 1,
        BufferFull = 2
    }


    /// <summary>
    /// Commands sent to the data collection service. The explicit values must stay stable where
    /// commands are passed as numbers.
    /// </summary>
    public enum DataCollectionCommandEnum
    {
        //
        // Summary:
        //     Starts a new stream with this name and with this client address of the client
        //     requesting a stream
        StartStream = 0,
        //
        // Summary:
        //     Stops the current stream
        StopStream = 1,
        //
        // Summary:
        //     Pauses the current stream
        Pause = 2,
        //
        // Summary:
        //     Continues the current stream if Pause() has been called before to pause the
        //     stream
        Continue = 3,
        //
        // Summary:
        //     Restarts BCommHelper's connection with HByteComm.
        RestartBComm = 4,
        // Summary:
        // Reload stream configuration from existing wintid configuration
        ReloadConfiguration = 5,
        // Summary:
        // Update the text shown on all terminals. This will start one timeclock that will update in a set interval
        UpdateSaldoTekstOnAllTerminals = 6
    }

    /// <summary>
    /// Terminal registration record types, named after their two-character codes. The numeric
    /// values are dense indexes and do not follow the codes; for example B8 is 7 and B9 is 8
    /// because there is no B7.
    /// </summary>
    public enum BCommRegistrationTypeEnum
    {
        /// <summary>
        /// Leggespåsetting
        /// </summary>
        B0 = 0,
        /// <summary>
        /// INN-registrering
        /// </summary>
        B1 = 1,
        /// <summary>
        /// UT-registrering
        /// </summary>
        B2 = 2,
        /// <summary>
        /// Overtidkode
        /// </summary>
        B3 = 3,
        /// <summary>
        /// Påkallregistreing
        /// </summary>
        B4 = 4,
        /// <summary>
        /// Fravær minutter
        /// </summary>
        B5 = 5,
        /// <summary>
        /// Tast 2
        /// </summary>
        B6 = 6,
        /// <summary>
        /// Sjekk
        /// </summary>
        B8 = 7,
        /// <summary>
        /// Tast 1
        /// </summary>
        B9 = 8,
        /// <summary>
        /// Fravær absolutt timer 
        /// </summary>
        CA = 9, 
        /// <summary>
        /// Fravær timefraksjon 
        /// </summary>
        CB = 10, 
        /// <summary>
        /// Mottaker telt type 0
        /// </summary>
        F0 = 11,
        /// <summary>
        /// Tast grunner type A
        /// </summary>
        FA = 12,
        /// <summary>
        /// Tast grunner type B
        /// </summary>
        FB = 13,
        /// <summary>
        /// Tast grunner type C
        /// </summary>
        FC = 14,
        /// <summary>
        /// Tast grunner type D
        /// </summary>
        FD = 15,
        /// <summary>
        /// Tast grunner type E
        /// </summary>
        FE = 16,
        /// <summary>
        /// Tast grunner type G
        /// </summary>
        FG = 17,
        /// <summary>
        /// Tast grunner type H.
        /// </summary>
        FH = 18,
        /// <summary>
        /// Person-servicering
        /// </summary>
        KS = 19,
        /// <summary>
        /// Mottaker telt type 0 med forhåndsvalgtype
        /// </summary>
        S0 = 20,
        /// <summary>
        /// Mottaker telt type 2 med forhåndsvalgtype
        /// </summary>
        S2 = 21,
        /// <summary>
        /// Viser terminalens og progamvareversjonsnummer
        /// </summary>
        S7 = 22,
        /// <summary>
        /// Kode timer leggespås Inn
        /// </summary>
        SA = 23,
        /// <summary>
        /// Kode timer leggespås Ut
        /// </summary>
        SB = 24,
        /// <summary>
        /// Høyte tast på
        /// </summary>
        SH = 25,
        /// <summary>
        /// Stemmer leggespås
        /// </summary>
        SV = 26,
        /// <summary>
        /// Status
        /// </summary>
        St = 27,
        /// <summary>
        /// Meldingsuttaking
        /// </summary>
        TM = 28,
        /// <summary>
        /// Mottaker telt type 1
        /// </summary>
        U0 = 29,
        /// <summary>
        /// Mottaker telt type 2
        /// </summary>
        X2 = 30,
        /// <summary>
        /// Mottaker telt type 4
        /// </summary>
        X4 = 31
    }

    /// <summary>
    /// Kind of registration string passed between terminal and service: a booking, a status request
    /// or a query.
    /// </summary>
    public enum BCommRegistrationStringCargoType
    {
        Booking,
        Status,
        Query
    }

}
