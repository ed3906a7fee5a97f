namespace Selnorix.Protocols.DNP3
{
    using System;
    using System.Collections.Generic;

    #region ParsingException

    /// <summary>
    /// Exceção usada para indicar um campo desconhecido ou inválido em um mensagem DNP3
    /// </summary>
    public class ParsingException : Exception
    {
        /// <summary>
        /// Keeps its own copy of the text; the message is also passed to the base Exception.
        /// </summary>
        private string message;
        public ParsingException(string message) : base(message)
        {
            this.message = message;
        }
    }

    #endregion
    #region ApplicationLayer

    /// <summary>
    /// Contém as estruturas de dados da camada de aplicação do protocolo DNP3.
    /// </summary>
    public class ApplicationLayer
    {
        /// <summary>
        /// Processa uma mensagem DNP3 da camada de aplicação e extraí suas informações.
        /// </summary>
        /// <param name="buffer">Buffer de bytes recebido.</param>
        /// <param name="offset">Índice da mensagem (ignora o cabeçalho).</param>
        /// <param name="count">Tamanho da mensagem.</param>
        /// <returns>Retorna a mensagem da camada de aplicação.</returns>
        public static ApplicationMessage Process(byte[] buffer, int offset, int count)
        {
            // Objects stays null when the message carries no object headers.
            ApplicationMessage appMsg = new ApplicationMessage();
            // Cursor into the buffer; the message occupies buffer[offset .. end).
            int cursor = offset;
            int end = offset + count;

            EnsureAvailable(buffer, end, cursor, 2);
            appMsg.applCtrl = new ApplControl(buffer[cursor++]);
            appMsg.fc = (ApplFunctionCodes)buffer[cursor++];

            // Only responses carry the two IIN octets after the function code; for requests the
            // object headers start right away.
            if (appMsg.fc == ApplFunctionCodes.Response || appMsg.fc == ApplFunctionCodes.UnsolicitedResponse)
            {
                EnsureAvailable(buffer, end, cursor, 2);
                appMsg.iin = new InternalIndications();
                appMsg.iin.FirstOctet = buffer[cursor++];
                appMsg.iin.SecondOctet = buffer[cursor++];
            }

            // Each pass reads one object header, and the ++cursor at the end of the pass steps past
            // the last byte consumed.
            while (cursor < end)
            {
                Dnp3ObjectRange obj = new Dnp3ObjectRange();

                // Obtém o grupo e a variação
                EnsureAvailable(buffer, end, cursor, 3);
                obj.Group = buffer[cursor++];
                obj.variation = buffer[cursor++];

                // Obtém o tipo de qualifier
                switch (buffer[cursor])
                {
                    case 0x00: // Começa e finaliza com 8 bits
                        EnsureAvailable(buffer, end, cursor + 1, 2);
                        obj.QualifierType = QualifierTypes.Range;
                        // With qualifier 0x00 the start and stop indexes are one byte each, for
                        // example 05 0A giving indexes 5 through 10.
                        obj.StartIndex = buffer[++cursor];
                        obj.LastIndex = buffer[++cursor];
                        break;

                    case 0x01: // Começa e finaliza com 16 bits
                        EnsureAvailable(buffer, end, cursor + 1, 4);
                        obj.QualifierType = QualifierTypes.Range;
                        obj.StartIndex = buffer[++cursor];
                        // Little-endian 16-bit indexes: bytes 34 12 give a start index of 0x1234.
                        obj.StartIndex |= (uint)buffer[++cursor] << 8;
                        obj.LastIndex = buffer[++cursor];
                        obj.LastIndex |= (uint)buffer[++cursor] << 8;
                        break;

                    // Qualifier 0x06 has no range bytes, so cursor stays on the qualifier.
                    case 0x06: // Todos os objetos
                        obj.QualifierType = QualifierTypes.All;
                        break;

                    default:
                        // Any other qualifier stops parsing, because the header length cannot be
                        // known.
                        throw new ParsingException("Unknown or Unimplemented Qualifier: 0x" + buffer[cursor].ToString("X2"));
                }

                switch (appMsg.fc)
                {
                    case ApplFunctionCodes.Write:
                        switch (obj.Type)
                        {
                            case ObjectTypes.InternalIndications:
                                // A write of internal indications carries one data byte after the
                                // header.
                                EnsureAvailable(buffer, end, cursor + 1, 1);
                                obj.Data = buffer[++cursor];
                                break;
                        }
                        break;

                    case ApplFunctionCodes.Response:
                    case ApplFunctionCodes.UnsolicitedResponse:

                        switch (obj.Type)
                        {
                            case ObjectTypes.BinaryInputWithStatus:

                                switch (obj.QualifierType)
                                {
                                    case QualifierTypes.Range:
                                        // Checks that the range is valid and that one byte per
                                        // point is present before the loop reads past cursor.
                                        int points = RangePoints(obj, buffer, end, cursor, 1);
                                        obj.Data = new BinaryInput[points];
                                        int j = 0;
                                        for (int i = (int)obj.StartIndex; i <= obj.LastIndex; ++i)
                                        {
                                            ((BinaryInput[])obj.Data)[j] = new BinaryInput((uint)i, buffer[++cursor]);
                                            ++j;
                                        }
                                        break;
                                }
                                break;

                            case ObjectTypes.AnalogInput16WithFlag:

                                switch (obj.QualifierType)
                                {
                                    case QualifierTypes.Range:
                                        // Each point takes three bytes: a flag, then a
                                        // little-endian 16-bit value; for example 01 E8 03 gives
                                        // the value 1000.
                                        int points = RangePoints(obj, buffer, end, cursor, 3);
                                        obj.Data = new AnalogInput16[points];
                                        int j = 0;
                                        for (int i = (int)obj.StartIndex; i <= obj.LastIndex; ++i)
                                        {
                                            // The flag is read so the cursor advances; it is not
                                            // stored in the point.
                                            byte flag = buffer[++cursor];
                                            ushort val = buffer[++cursor];
                                            val |= (ushort)(buffer[++cursor] << 8);
                                            ((AnalogInput16[])obj.Data)[j] = new AnalogInput16((uint)i, "", val, EventClasses.Class_1);
                                            ++j;
                                        }
                                        break;
                                }
                                break;

                            case ObjectTypes.BinaryInputChange:

                                switch (obj.QualifierType)
                                {
                                    case QualifierTypes.Range:
                                        int points = RangePoints(obj, buffer, end, cursor, 1);
                                        obj.Data = new BinaryInputChange[points];
                                        int j = 0;
                                        for (int i = (int)obj.StartIndex; i <= obj.LastIndex; ++i)
                                        {
                                            ((BinaryInputChange[])obj.Data)[j] = new BinaryInputChange(EventClasses.No_Event, (uint)i, buffer[++cursor]);
                                            ++j;
                                        }
                                        break;
                                }
                                break;
                        }

                        break;

                    case ApplFunctionCodes.Read:
                        break;

                    default:
                        // Pula tudo
                        cursor = end;
                        break;
                }

                // The list is created on demand, so a message without objects leaves it null.
                if (appMsg.objects == null) appMsg.objects = new List<Dnp3ObjectRange>();
                appMsg.objects.Add(obj);

                ++cursor;
            }

            return appMsg;
        }

        /// <summary>
        /// Verifica se o buffer contém os bytes indicados, antes do fim da mensagem.
        /// </summary>
        private static void EnsureAvailable(byte[] buffer, int end, int first, long length)
        {
            // The sum is done as long so a large range times its point size cannot overflow and
            // pass the check.
            if (first < 0 || (long)first + length > Math.Min(end, buffer.Length))
                throw new ParsingException("Message too short");
        }

        /// <summary>
        /// Retorna a quantidade de pontos da faixa e verifica se os dados cabem no buffer.
        /// </summary>
        private static int RangePoints(Dnp3ObjectRange obj, byte[] buffer, int end, int cursor, int bytesPerPoint)
        {
            // A reversed range would make the point count zero or negative.
            if (obj.LastIndex < obj.StartIndex)
                throw new ParsingException("Invalid range: start index greater than last index");
            // Both ends are inclusive: indexes 3 through 7 give 5 points.
            long points = (long)obj.LastIndex - (long)obj.StartIndex + 1;
            // The point data starts at cursor + 1, the byte after the last header byte.
            EnsureAvailable(buffer, end, cursor + 1, points * bytesPerPoint);
            return (int)points;
        }
    }

    #endregion
    #region ApplicationMessage

    /// <summary>
    /// Estrutura que contém uma mensagem da camada de aplicação de um protocolo DNP3.
    /// </summary>
    public class ApplicationMessage
    {
        /// <summary>
        /// Byte de controle da camada de aplicação (usado no bit FIR e FIN ação para controlar a mensagem).
        /// </summary>
        public ApplControl applCtrl;

        /// <summary>
        /// Função a ser implementada (com relação ao protocolo DNP3).
        /// </summary>
        public ApplFunctionCodes fc;

        /// <summary>
        /// Indicador IIN que contém informações importantes sobre o dispositivo.
        /// </summary>
        public InternalIndications iin;

        /// <summary>
        /// Corpo da mensagem.
        /// </summary>
        public List<Dnp3ObjectRange> objects;
    }

    #endregion
    #region ApplControl

    #region Campos de dados da Camada de Aplicação

    /// <summary>
    /// Byte de Controle de Aplicação.
    /// Contém as informações de controle do tipo de mensagem.
    /// </summary>
    public class ApplControl
    {
        private byte octet;

        public byte Octet { get { return octet; } set { octet = value; } }

        /// <summary>
        /// Each flag is set with OR on its bit and cleared with AND on the inverted mask, so the
        /// other bits are unchanged.
        /// </summary>
        public bool FIR { get { return (octet & 0x80) == 0x80; } set { if (value) octet |= 0x80; else octet &= 0x7F; } }
        public bool FIN { get { return (octet & 0x40) == 0x40; } set { if (value) octet |= 0x40; else octet &= 0xBF; } }
        public bool CON { get { return (octet & 0x20) == 0x20; } set { if (value) octet |= 0x20; else octet &= 0xDF; } }
        public bool UNSOLICITED { get { return (octet & 0x10) == 0x10; } set { if (value) octet |= 0x10; else octet &= 0xEF; } }
        /// <summary>
        /// Sequence number in the low four bits; a value above 15 would spill into the flag bits
        /// because it is not masked.
        /// </summary>
        public int SEQ { get { return octet & 0x0F; } set { octet = (byte)((octet & 0xF0) | value); } }

        /// <summary>
        /// Construtor vazio.
        /// </summary>
        public ApplControl()
        {
            octet = 0x00;
        }

        /// <summary>
        /// Construtor com um byte para inicialização.
        /// </summary>
        /// <param name="applControlOctet">Octeto inicial de configuração.</param>
        public ApplControl(byte applControlOctet)
        {
            octet = applControlOctet;
        }
    }

    #endregion
    #region InternalIndications

    /// <summary>
    /// Indicadores IIN.
    /// Usados em envio de repostas de um servidor DNP3 para destacar problemas com a execução das funções e alguns outros alertas.
    /// </summary>
    public class InternalIndications
    {
        private ushort word;

        public InternalIndications()
        {
            // Starts with only bit 0x0080, the Restart flag, set.
            word = 0x0080;
        }

        public bool AllStations { get { return (word & 0x0001) != 0; } set { if (value) word |= 0x0001; else word &= 0xFFFE; } }
        public bool Class1 { get { return (word & 0x0002) != 0; } set { if (value) word |= 0x0002; else word &= 0xFFFD; } }
        public bool Class2 { get { return (word & 0x0004) != 0; } set { if (value) word |= 0x0004; else word &= 0xFFFB; } }
        public bool Class3 { get { return (word & 0x0008) != 0; } set { if (value) word |= 0x0008; else word &= 0xFFF7; } }
        public bool Restart { get { return (word & 0x0080) != 0; } set { if (value) word |= 0x0080; else word &= 0xFF7F; } }
        public bool BadFunction { get { return (word & 0x0100) != 0; } set { if (value) word |= 0x0100; else word &= 0xFEFF; } }
        public bool ObjectUnknown { get { return (word & 0x0200) != 0; } set { if (value) word |= 0x0200; else word &= 0xFDFF; } }

        /// <summary>
        /// The first octet on the wire is the low byte of the word and the second octet is the high
        /// byte, for example 80 00 gives 0x0080.
        /// </summary>
        public byte FirstOctet { get { return (byte)(word & 0x00FF); } set { word = (ushort)((word & 0xFF00) | value); } }
        public byte SecondOctet { get { return (byte)(word >> 8); } set { word = (ushort)((word & 0x00FF) | (value << 8)); } }

        /// <summary>
        /// Retorna ou define o bit requisitado (true caso seja igual a 1).
        /// </summary>
        /// <param name="index">Índice da posição.</param>
        /// <returns>Retorna o valor do bit.</returns>
        public bool this[int index] { get { return (word & (1 << index)) != 0; } set { if (value) word |= (ushort)(1 << index); else word &= (ushort)~(1 << index); } }
    }

    #endregion
    #endregion
}
